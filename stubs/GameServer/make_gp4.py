#!/usr/bin/env python3
"""Writes the stand-in server's Guitar Pro 4 songs. songs/riff.gp4: one guitar track in standard
tuning, 100 BPM, four 4/4 measures of quarter notes on the low strings, the last measure a
C major chord. songs/effects.gp4: the beats and effects real files have (a marker, a repeat with
two endings, a tempo change, a rest, a dotted note, a triplet, hammer-on, bend, tie and slide).
songs/riff.mp3: the riff's audio as a blank placeholder, 10 s of silent MPEG-1 Layer III frames
(no encoder here). Run it again after changing the notes."""
import struct
out = bytearray()
def byte(v): out.extend(struct.pack('<B', v & 0xff))
def sbyte(v): out.extend(struct.pack('<b', v))
def i32(v): out.extend(struct.pack('<i', v))
def bsize(text, size):
    b = text.encode('latin-1'); byte(len(b)); out.extend(b.ljust(size, b'\0'))
def ibstring(text):
    b = text.encode('latin-1'); i32(len(b) + 1); byte(len(b)); out.extend(b)
def istring(text):
    b = text.encode('latin-1'); i32(len(b)); out.extend(b)

def song(path, title, lyrics, tempo, headers, beats):
    """headers: per measure (flags, extra bytes writer); beats: writes the track's measures."""
    out.clear()
    bsize('FICHIER GUITAR PRO v4.06', 30)
    for field in [title, '', 'Stand-in Band', '', '', '', '', '']:
        ibstring(field)
    i32(0)              # notice lines
    byte(0)             # triplet feel
    i32(1)              # lyrics track
    i32(1); istring(lyrics)
    for _ in range(4):
        i32(1); istring('')
    i32(tempo)
    i32(0); sbyte(0)    # key, octave
    for ch in range(64):
        i32(25 if ch % 16 != 9 else 0)
        byte(13); byte(8); byte(0); byte(0); byte(0); byte(0); byte(0); byte(0)
    i32(len(headers)); i32(1)
    for flags, extra in headers:
        byte(flags)
        extra()
    # track
    byte(0); bsize('Guitar', 40); i32(6)
    for note in [64, 59, 55, 50, 45, 40, 0]: i32(note)
    i32(1); i32(1); i32(2); i32(24); i32(0); byte(255); byte(0); byte(0); byte(0)
    beats()
    open(path, 'wb').write(out)

def note(string, fret, flags=0x00, duration=0, note_flags=0x20, kind=1, effects=None):
    """One beat with one note; effects writes the note's effect bytes (note flag 0x08)."""
    byte(flags); sbyte(duration)
    if flags & 0x20: i32(3)                # a triplet
    byte(1 << (7 - string))
    byte(note_flags | (0x08 if effects else 0)); byte(kind); sbyte(fret)
    if effects: effects()

def riff():
    # measures 1-3 single notes (string, fret), measure 4 a chord
    riffs = [[(6, 0), (6, 3), (5, 0), (5, 2)], [(6, 0), (6, 3), (5, 0), (5, 2)], [(4, 0), (4, 2), (5, 3), (5, 2)]]
    for m in range(3):
        i32(4)
        for string, fret in riffs[m]:
            note(string, fret)
    i32(1)
    byte(0x00); sbyte(-2)                      # a whole-note chord
    chord = {1: 0, 2: 1, 3: 0, 4: 2, 5: 3}     # C major x32010: string -> fret
    flags = 0
    for s in chord: flags |= 1 << (7 - s)
    byte(flags)
    for s in sorted(chord):
        byte(0x20); byte(1); sbyte(chord[s])

def four_four(): byte(4); byte(4)
def nothing(): pass
song('songs/riff.gp4', 'Stand-in Riff', 'Hel-lo world, play a-long', 100,
     [(0x03, four_four)] + [(0, nothing)] * 3, riff)

def effects():
    def hammer(): byte(0x02); byte(0x00)
    def bend():
        byte(0x01); byte(0x00)
        sbyte(1); i32(100); i32(3)             # a bend of a whole tone (100), three points
        for position, value in [(0, 0), (30, 100), (60, 100)]:
            i32(position); i32(value); byte(0)
    def slide(): byte(0x00); byte(0x08); sbyte(1)
    i32(4)
    byte(0x40); byte(0x02); sbyte(0); byte(0)  # a quarter rest, no strings
    note(6, 0, flags=0x01)                     # a dotted quarter
    note(6, 2, duration=1, effects=hammer)     # an eighth, hammered on
    note(5, 2, effects=bend)
    i32(5)
    for fret in [0, 2, 3]:
        note(5, fret, flags=0x20, duration=1)  # three triplet eighths: one beat
    note(5, 0, duration=-1, kind=2)            # a half note tied to the last: fret 3
    note(4, 2, effects=slide)
    i32(1)
    byte(0x50); byte(0x02); sbyte(-2)          # a whole rest, where the tempo changes to 60
    sbyte(-1)
    for _ in range(6): sbyte(-1)
    i32(60); byte(0); byte(0)
    byte(0)

def marker(): byte(4); byte(4); ibstring('Intro'); i32(0)
song('songs/effects.gp4', 'Stand-in Effects', '', 120,
     [(0x03 | 0x04 | 0x20, marker), (0x08 | 0x10, lambda: (byte(1), byte(1))), (0x10, lambda: byte(2))], effects)

# 128 kbit/s, 44.1 kHz, padded, mono: 418 bytes a frame of 1152 samples; zero side information and
# main data decode to silence.
with open('songs/riff.mp3', 'wb') as f:
    f.write((bytes([0xFF, 0xFB, 0x92, 0xC0]) + bytes(414)) * (10 * 44100 // 1152 + 1))
