#!/usr/bin/env python3
"""Writes the stand-in server's Guitar Pro 4 song (songs/riff.gp4): one guitar track in standard
tuning, 100 BPM, four 4/4 measures of quarter notes on the low strings, the last measure a
C major chord. Run it again after changing the notes."""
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

bsize('FICHIER GUITAR PRO v4.06', 30)
for field in ['Stand-in Riff', '', 'Stand-in Band', '', '', '', '', '']:
    ibstring(field)
i32(0)              # notice lines
byte(0)             # triplet feel
i32(1)              # lyrics track
i32(1); istring('Hel-lo world, play a-long')
for _ in range(4):
    i32(1); istring('')
i32(100)            # tempo
i32(0); sbyte(0)    # key, octave
for ch in range(64):
    i32(25 if ch % 16 != 9 else 0)
    byte(13); byte(8); byte(0); byte(0); byte(0); byte(0); byte(0); byte(0)
measures = 4
i32(measures); i32(1)
for m in range(measures):
    flags = 0x03 if m == 0 else 0
    byte(flags)
    if flags & 1: byte(4)
    if flags & 2: byte(4)
# track
byte(0); bsize('Guitar', 40); i32(6)
for note in [64, 59, 55, 50, 45, 40, 0]: i32(note)
i32(1); i32(1); i32(2); i32(24); i32(0); byte(255); byte(0); byte(0); byte(0)
# beats: measures 1-3 single notes (string, fret), measure 4 a chord
riffs = [[(6, 0), (6, 3), (5, 0), (5, 2)], [(6, 0), (6, 3), (5, 0), (5, 2)], [(4, 0), (4, 2), (5, 3), (5, 2)]]
for m in range(3):
    i32(4)
    for string, fret in riffs[m]:
        byte(0x00); sbyte(0)               # flags, quarter
        byte(1 << (7 - string))            # one string
        byte(0x20); byte(1); sbyte(fret)   # note: type normal, fret
i32(1)
byte(0x00); sbyte(-2)                      # a whole-note chord
chord = {1: 0, 2: 1, 3: 0, 4: 2, 5: 3}     # C major x32010: string -> fret
flags = 0
for s in chord: flags |= 1 << (7 - s)
byte(flags)
for s in sorted(chord):
    byte(0x20); byte(1); sbyte(chord[s])
open('songs/riff.gp4', 'wb').write(out)
