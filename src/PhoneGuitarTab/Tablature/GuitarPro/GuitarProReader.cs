/*
 * Parses a Guitar Pro byte stream in one forward pass, so every field must be read or skipped in
 * file order even when its value is dropped. ReadSong reads the song header, then all measure
 * headers, then all tracks, then the beats of each measure for each track, and branches on major
 * and gp500 pick which fields exist. The tracks and the last fret on each string are kept in
 * Reader fields, so note reading can size its string arrays and give tie notes the fret they
 * continue. The primitive readers at the end throw when the stream ends early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
	/// <summary>
	/// Reads the binary Guitar Pro 3, 4 and 5 formats (.gp3, .gp4, .gp5) into a GuitarProSong.
	/// Every measure gets the time signature in effect, tied notes get the fret they continue, and
	/// of a Guitar Pro 5 measure only the first voice is kept. Bad or cut data throws.
	/// </summary>
	public static class GuitarProReader
	{
		/// <summary>
		/// A new Reader is built for each call, so no parse state carries over between songs;
		/// reading starts at the stream's current position.
		/// </summary>
		public static GuitarProSong Read(Stream stream)
		{
			return new Reader(stream).ReadSong();
		}

		/// <summary>
		/// Holds the parse state of one song; its methods must run in the order ReadSong calls
		/// them, since each starts at the byte where the one before stopped.
		/// </summary>
		class Reader
		{
			readonly BinaryReader input;
			/// <summary>
			/// Major version digit, 3 to 5 once ReadSong has checked it; most branches test it.
			/// </summary>
			int major;
			/// <summary>
			/// True when the version ends in "5.00"; those files lack some fields that ReadSong,
			/// ReadTrack and ReadMixTableChange read for other 5.x files.
			/// </summary>
			bool gp500;
			/// <summary>
			/// Set before any measure is read, since ReadNotes needs each track's string count.
			/// </summary>
			GuitarProTrack[] tracks;
			/// <summary>
			/// Per track, the last fret read on each of up to seven strings, carried across
			/// measures in file order; it starts at 0.
			/// </summary>
			int[][] lastFrets;

			public Reader(Stream stream)
			{
				// Latin-1 maps each byte to one character, so byte lengths and character lengths
				// agree.
				input = new BinaryReader(stream, Encoding.Latin1);
			}

			public GuitarProSong ReadSong()
			{
				string version = ReadByteSizeString(30);
				// The length check makes sure index 20, read below, exists.
				if (!version.StartsWith("FICHIER GUITAR PRO ", StringComparison.Ordinal) || version.Length < 22)
				{
					throw new InvalidDataException("not a Guitar Pro file: " + version);
				}
				// The prefix has 19 characters, so index 20 is the second character after it. A
				// non-digit there gives a value outside 3 to 5 ('v' gives 70) and is rejected
				// below.
				major = version[20] - '0';
				gp500 = version.EndsWith("5.00", StringComparison.Ordinal);
				if (major < 3 || major > 5)
				{
					throw new InvalidDataException("unsupported Guitar Pro version: " + version);
				}

				GuitarProSong.SongHeader header = new GuitarProSong.SongHeader();
				header.Tablature = new GuitarProSong.TablatureInfo { Title = ReadInfo() };
				if (major < 5)
				{
					ReadBool(); // triplet feel
				}
				if (major >= 4)
				{
					header.Lyrics = ReadLyrics();
				}
				if (major == 5)
				{
					if (!gp500)
					{
						Skip(19); // master effect
					}
					ReadPageSetup();
					ReadIntByteSizeString(); // tempo name
				}
				int tempo = ReadInt();
				if (major == 5)
				{
					if (!gp500)
					{
						ReadBool(); // hide tempo
					}
					ReadByte(); // key
					ReadInt(); // octave
				}
				else
				{
					ReadInt(); // key
					if (major == 4)
					{
						ReadByte(); // octave
					}
				}
				header.AdditionalInfo = new GuitarProSong.SongAdditionalInfo { Tempo = tempo, MidiChannels = ReadMidiChannels() };
				if (major == 5)
				{
					Skip(19 * 2); // directions
					Skip(4); // master reverb
				}

				int measureCount = ReadInt();
				int trackCount = ReadInt();
				// The limits bound the arrays allocated below, at most 100000 × 128 measure-track
				// pairs.
				if (measureCount < 0 || trackCount <= 0 || measureCount > 100000 || trackCount > 128)
				{
					throw new InvalidDataException("bad measure or track count");
				}
				GuitarProMeasure[] measures = new GuitarProMeasure[measureCount];
				for (int i = 0; i < measureCount; i++)
				{
					// Each header starts from the previous one's time signature, and Guitar Pro 3
					// and 4 endings look back over the headers already read, so this loop must
					// stay in order.
					measures[i] = ReadMeasureHeader(i == 0 ? null : measures[i - 1], measures, i);
				}
				tracks = new GuitarProTrack[trackCount];
				lastFrets = new int[trackCount][];
				for (int i = 0; i < trackCount; i++)
				{
					tracks[i] = ReadTrack(i);
					// Seven entries fit any track, as ReadTrack rejects more than seven strings.
					lastFrets[i] = new int[7];
				}
				if (major == 5)
				{
					// Bytes between the tracks and the first measure: two in 5.00 files, one in
					// later 5.x files.
					Skip(gp500 ? 2 : 1);
				}
				// Measure-major, as in the file: for each measure, every track's beats in turn.
				// With 3 tracks, measure 2 of track 1 is at 2 * 3 + 1 = 7.
				MeasureTrack[] pairs = new MeasureTrack[measureCount * trackCount];
				for (int m = 0; m < measureCount; m++)
				{
					for (int t = 0; t < trackCount; t++)
					{
						pairs[m * trackCount + t] = ReadMeasure(t);
					}
				}
				return new GuitarProSong
				{
					Header = header,
					Body = new GuitarProSong.SongBody { Tracks = tracks, Measures = measures, MeasureTrackPairs = pairs }
				};
			}

			/// <summary>
			/// Title, subtitle, artist, album, words, (GP5: music), copyright, tab, instructions,
			/// notice lines; the title is kept.
			/// </summary>
			string ReadInfo()
			{
				string title = ReadIntByteSizeString();
				// Guitar Pro 5 has one more text field between the title and the notice.
				int fields = major == 5 ? 8 : 7;
				for (int i = 0; i < fields; i++)
				{
					ReadIntByteSizeString();
				}
				// A negative notice count reads no lines.
				int notice = ReadInt();
				for (int i = 0; i < notice; i++)
				{
					ReadIntByteSizeString();
				}
				return title;
			}

			GuitarProSong.SongLyrics ReadLyrics()
			{
				// Five lines, each after its starting measure, which is dropped.
				GuitarProSong.SongLyrics lyrics = new GuitarProSong.SongLyrics { TrackNumber = ReadInt(), Lines = new string[5] };
				for (int i = 0; i < 5; i++)
				{
					ReadInt(); // starting measure
					lyrics.Lines[i] = ReadIntSizeString();
				}
				return lyrics;
			}

			void ReadPageSetup()
			{
				Skip(4 * 7); // page size, margins, score size
				Skip(2); // header and footer flags
				for (int i = 0; i < 10; i++)
				{
					ReadIntByteSizeString();
				}
			}

			MidiChannelInfo[] ReadMidiChannels()
			{
				MidiChannelInfo[] channels = new MidiChannelInfo[64];
				for (int i = 0; i < 64; i++)
				{
					int instrument = ReadInt();
					int volume = ReadByte();
					// Each channel takes 12 bytes: a 4-byte program, a volume byte and seven more.
					Skip(5 + 2); // balance, chorus, reverb, phaser, tremolo; two blanks
					// A negative program becomes 0.
					channels[i] = new MidiChannelInfo { Instrument = Math.Max(instrument, 0), Volume = volume };
				}
				return channels;
			}

			GuitarProMeasure ReadMeasureHeader(GuitarProMeasure previous, GuitarProMeasure[] headers, int index)
			{
				// Guitar Pro 5 has one extra byte before every header after the first.
				if (major == 5 && previous != null)
				{
					Skip(1);
				}
				int flags = ReadByte();
				GuitarProMeasure measure = new GuitarProMeasure
				{
					NumeratorSignature = previous != null ? previous.NumeratorSignature : (byte)4,
					DenominatorSignature = previous != null ? previous.DenominatorSignature : (byte)4
				};
				if ((flags & 0x01) != 0)
				{
					measure.NumeratorSignature = (byte)ReadByte();
				}
				if ((flags & 0x02) != 0)
				{
					measure.DenominatorSignature = (byte)ReadByte();
				}
				// A zero numerator or denominator, whether read or inherited, throws.
				if (measure.NumeratorSignature == 0 || measure.DenominatorSignature == 0)
				{
					throw new InvalidDataException("bad time signature in measure " + (index + 1));
				}
				measure.RepeatOpen = (flags & 0x04) != 0;
				if ((flags & 0x08) != 0)
				{
					// Guitar Pro 5 stores the count one higher than 3 and 4, so it is lowered by
					// one to match.
					measure.RepeatClose = major == 5 ? ReadByte() - 1 : ReadByte();
				}
				// The ending and marker fields come in opposite orders in the two layouts, and
				// Guitar Pro 5 stores the ending bit mask directly.
				if (major == 5)
				{
					if ((flags & 0x20) != 0)
					{
						measure.PresenceMarker = ReadMarker();
					}
					if ((flags & 0x10) != 0)
					{
						measure.AlternateEndings = ReadByte();
					}
				}
				else
				{
					if ((flags & 0x10) != 0)
					{
						measure.AlternateEndings = AlternateEnding(ReadByte(), headers, index);
					}
					if ((flags & 0x20) != 0)
					{
						measure.PresenceMarker = ReadMarker();
					}
				}
				if ((flags & 0x40) != 0)
				{
					Skip(2); // key signature
				}
				if (major == 5)
				{
					if ((flags & 0x03) != 0)
					{
						Skip(4); // beams
					}
					// Guitar Pro 5 has one byte here when the measure is not an alternate ending.
					if ((flags & 0x10) == 0)
					{
						Skip(1);
					}
					Skip(1); // triplet feel
				}
				return measure;
			}

			/// <summary>
			/// Guitar Pro 3 and 4 store the number of an ending: it covers the passes up to that
			/// number that the earlier endings of the same repeat did not take.
			/// </summary>
			static int AlternateEnding(int number, GuitarProMeasure[] headers, int index)
			{
				// Walks back to the measure that opens the repeat, gathering the passes earlier
				// endings already cover; the opening measure itself is not included.
				int taken = 0;
				for (int i = index - 1; i >= 0; i--)
				{
					if (headers[i].RepeatOpen)
					{
						break;
					}
					taken |= headers[i].AlternateEndings;
				}
				// Number 3 after an ending covering passes 1 and 2 (taken 0b011): 0b111 & ~0b011 =
				// 0b100, pass 3 only.
				return ((1 << number) - 1) & ~taken;
			}

			GuitarProMeasure.Marker ReadMarker()
			{
				GuitarProMeasure.Marker marker = new GuitarProMeasure.Marker { Name = ReadIntByteSizeString() };
				Skip(4); // colour
				return marker;
			}

			GuitarProTrack ReadTrack(int index)
			{
				// Guitar Pro 5 has a byte before the first track, and 5.00 files one before every
				// track.
				if (major == 5 && (index == 0 || gp500))
				{
					Skip(1);
				}
				int flags = ReadByte();
				GuitarProTrack track = new GuitarProTrack { Name = ReadByteSizeString(40) };
				int strings = ReadInt();
				if (strings < 1 || strings > 7)
				{
					throw new InvalidDataException("bad string count " + strings);
				}
				// Seven tuning values are always stored; only the first strings of them are kept.
				int[] tuning = new int[7];
				for (int i = 0; i < 7; i++)
				{
					tuning[i] = ReadInt();
				}
				track.StringNumber = strings;
				track.StringTuning = new int[strings];
				Array.Copy(tuning, track.StringTuning, strings);
				ReadInt(); // port
				// The stored channel is 1-based; minus one gives the 0-based MidiChannels index.
				track.Channel = ReadInt() - 1;
				ReadInt(); // effect channel
				// Index 9 within a port of 16 is MIDI channel 10, the General MIDI percussion
				// channel.
				track.IsDrumsTrack = (flags & 0x01) != 0 || track.Channel % 16 == 9;
				ReadInt(); // frets
				ReadInt(); // capo
				Skip(4); // colour
				if (major == 5)
				{
					Skip(gp500 ? 44 : 49);
					if (!gp500)
					{
						ReadIntByteSizeString();
						ReadIntByteSizeString();
					}
				}
				return track;
			}

			MeasureTrack ReadMeasure(int trackIndex)
			{
				MeasureTrack measure = new MeasureTrack { Beats = ReadVoice(trackIndex) };
				if (major == 5)
				{
					// The second voice must still be read to reach the next measure's bytes.
					ReadVoice(trackIndex); // the second voice is dropped
					Skip(1); // line break
				}
				return measure;
			}

			List<GuitarProBeat> ReadVoice(int trackIndex)
			{
				int count = ReadInt();
				if (count < 0 || count > 1024)
				{
					throw new InvalidDataException("bad beat count " + count);
				}
				List<GuitarProBeat> beats = new List<GuitarProBeat>(count);
				for (int i = 0; i < count; i++)
				{
					beats.Add(ReadBeat(trackIndex));
				}
				return beats;
			}

			GuitarProBeat ReadBeat(int trackIndex)
			{
				int flags = ReadByte();
				GuitarProBeat beat = new GuitarProBeat();
				if ((flags & 0x40) != 0)
				{
					int status = ReadByte();
					// Guitar Pro 5 tests bit 0x02 of the status for an empty beat, 3 and 4 compare
					// the whole byte.
					beat.EmptyBit = major == 5 ? (status & 0x02) == 0 : status == 0x00;
					beat.RestBit = status == 0x02;
				}
				beat.DottedNotes = (flags & 0x01) != 0;
				int duration = ReadSignedByte();
				// Only the stored values -2 to 4 reach the cast below.
				if (duration < -2 || duration > 4)
				{
					throw new InvalidDataException("bad duration " + duration);
				}
				beat.Duration = (Duration)duration;
				if ((flags & 0x20) != 0)
				{
					beat.NTuplet = ReadInt();
				}
				if ((flags & 0x02) != 0)
				{
					beat.ChordDiagram = ReadChord();
				}
				if ((flags & 0x04) != 0)
				{
					ReadIntByteSizeString(); // text
				}
				if ((flags & 0x08) != 0)
				{
					ReadBeatEffects();
				}
				if ((flags & 0x10) != 0)
				{
					beat.MixTableChange = ReadMixTableChange();
				}
				// Notes follow every optional beat field; Guitar Pro 5 then adds a two-byte flags
				// word.
				ReadNotes(beat, trackIndex);
				if (major == 5)
				{
					int flags2 = ReadShort();
					if ((flags2 & 0x0800) != 0)
					{
						Skip(1);
					}
				}
				return beat;
			}

			GuitarProBeat.Chord ReadChord()
			{
				GuitarProBeat.Chord chord = new GuitarProBeat.Chord();
				if (major == 5)
				{
					// Guitar Pro 5 chords have a fixed layout; only the 21-byte name field is
					// kept.
					Skip(17);
					chord.Name = ReadByteSizeString(21);
					Skip(4 + 4 + 7 * 4 + 32);
					return chord;
				}
				// Guitar Pro 3 and 4 chords have two layouts, picked by this byte.
				bool newFormat = ReadBool();
				if (!newFormat)
				{
					chord.Name = ReadIntByteSizeString();
					if (ReadInt() != 0)
					{
						Skip(6 * 4);
					}
					return chord;
				}
				if (major == 3)
				{
					Skip(1 + 3 + 4 * 5 + 1);
					chord.Name = ReadByteSizeString(22);
					Skip(4 * 3 + 4 + 6 * 4 + 4 + 2 * 4 * 3 + 7 + 1);
				}
				else
				{
					Skip(1 + 3 + 3 + 4 * 2 + 1);
					chord.Name = ReadByteSizeString(22);
					Skip(3 + 4 + 7 * 4 + 1 + 5 * 3 + 7 + 1 + 7 + 1);
				}
				return chord;
			}

			void ReadBeatEffects()
			{
				int flags1 = ReadByte();
				// Guitar Pro 3 has one flags byte; flags2 stays 0 so its tests below read nothing.
				int flags2 = major >= 4 ? ReadByte() : 0;
				if ((flags1 & 0x20) != 0)
				{
					int slap = ReadByte();
					if (major == 3)
					{
						if (slap == 0)
						{
							ReadInt(); // tremolo bar
						}
						else
						{
							ReadInt();
						}
					}
				}
				if ((flags2 & 0x04) != 0)
				{
					// Guitar Pro 4 and 5 store the tremolo bar as a bend curve, read and dropped.
					ReadBend(); // tremolo bar
				}
				if ((flags1 & 0x40) != 0)
				{
					Skip(2); // stroke
				}
				if ((flags2 & 0x02) != 0)
				{
					Skip(1); // pick stroke
				}
			}

			GuitarProBeat.MixTable ReadMixTableChange()
			{
				// Each of the six values below and the tempo is negative when unchanged; only
				// changed ones are followed by a duration byte, so all are kept until the tempo is
				// read.
				int instrument = ReadSignedByte();
				if (major == 5)
				{
					Skip(16); // RSE instrument
				}
				int[] values = new int[6];
				for (int i = 0; i < 6; i++)
				{
					values[i] = ReadSignedByte();
				}
				if (major == 5)
				{
					ReadIntByteSizeString(); // tempo name
				}
				int tempo = ReadInt();
				for (int i = 0; i < 6; i++)
				{
					if (values[i] >= 0)
					{
						Skip(1); // duration
					}
				}
				GuitarProBeat.MixTable table = new GuitarProBeat.MixTable();
				if (tempo >= 0)
				{
					Skip(1); // duration
					if (major == 5 && !gp500)
					{
						Skip(1); // hide tempo
					}
					table.Tempo = new GuitarProBeat.MixTableItem { NewValue = tempo };
				}
				if (major >= 4)
				{
					Skip(1); // all-tracks flags
				}
				if (major == 5)
				{
					Skip(1); // wah
					if (!gp500)
					{
						ReadIntByteSizeString();
						ReadIntByteSizeString();
					}
				}
				return table;
			}

			void ReadNotes(GuitarProBeat beat, int trackIndex)
			{
				// Bit 6 (0x40) is the first string: string n tests 1 << (7 - n). On a six-string
				// track 0x24 marks strings 2 and 5, stored at indexes 1 and 4; bits past
				// StringNumber are ignored.
				int stringFlags = ReadByte();
				GuitarProTrack track = tracks[trackIndex];
				beat.Strings = new bool[track.StringNumber];
				List<GuitarProNote2> notes = new List<GuitarProNote2>();
				for (int stringNumber = 1; stringNumber <= track.StringNumber; stringNumber++)
				{
					if ((stringFlags & (1 << (7 - stringNumber))) != 0)
					{
						beat.Strings[stringNumber - 1] = true;
						notes.Add(ReadNote(stringNumber - 1, trackIndex));
					}
				}
				// Notes keep string order, so Notes[i] need not be on string i; StringIndex tells.
				beat.Notes = notes.ToArray();
			}

			GuitarProNote2 ReadNote(int stringIndex, int trackIndex)
			{
				int flags = ReadByte();
				GuitarProNote2 note = new GuitarProNote2
				{
					StringIndex = stringIndex,
					IsGhostNote = (flags & 0x04) != 0,
					IsDotted = major < 5 && (flags & 0x02) != 0,
					Dynamic = Dynamic.F,
					FingeringLeftHand = Fingering.None
				};
				// Flag 0x20 gates both this type byte and the fret byte read further down.
				if ((flags & 0x20) != 0)
				{
					int type = ReadByte();
					note.IsTieNote = type == 0x02;
					note.IsDeadNote = type == 0x03;
				}
				if (major < 5 && (flags & 0x01) != 0)
				{
					Skip(2); // time-independent duration
				}
				if ((flags & 0x10) != 0)
				{
					int dynamic = ReadSignedByte();
					// Stored dynamics 1 to 8 become 0 to 7; anything else is Invalid.
					note.Dynamic = dynamic >= 1 && dynamic <= 8 ? (Dynamic)(dynamic - 1) : Dynamic.Invalid;
				}
				if ((flags & 0x20) != 0)
				{
					int fret = ReadSignedByte();
					// A tie note's fret byte is consumed but replaced by the string's last fret;
					// other frets are clamped to 0..99.
					note.FretNumber = note.IsTieNote ? lastFrets[trackIndex][stringIndex] : Math.Max(0, Math.Min(99, fret));
				}
				else
				{
					// With no fret stored, the note repeats the string's last fret.
					note.FretNumber = lastFrets[trackIndex][stringIndex];
				}
				// Updated for every note so the next tie on this string finds it.
				lastFrets[trackIndex][stringIndex] = note.FretNumber;
				if ((flags & 0x80) != 0)
				{
					note.FingeringLeftHand = (Fingering)ReadSignedByte();
					ReadSignedByte(); // right hand
				}
				if (major == 5)
				{
					if ((flags & 0x01) != 0)
					{
						Skip(8); // duration percent
					}
					// Guitar Pro 5 notes have one more byte here.
					Skip(1);
				}
				if ((flags & 0x08) != 0)
				{
					note.Effects = ReadNoteEffects();
				}
				return note;
			}

			GuitarProNote ReadNoteEffects()
			{
				GuitarProNote effects = new GuitarProNote();
				int flags1 = ReadByte();
				int flags2 = major >= 4 ? ReadByte() : 0;
				effects.HammerOnPullOff = (flags1 & 0x02) != 0;
				if ((flags1 & 0x01) != 0)
				{
					effects.Bend = ReadBend();
				}
				if ((flags1 & 0x10) != 0)
				{
					Skip(major == 5 ? 5 : 4); // grace note
				}
				// Guitar Pro 3 has no second flags byte; its slide is a single flag and ends the
				// effects.
				if (major == 3)
				{
					if ((flags1 & 0x04) != 0)
					{
						effects.Slide = Slide.ShiftSlide;
					}
					return effects;
				}
				if ((flags2 & 0x04) != 0)
				{
					Skip(1); // tremolo picking
				}
				if ((flags2 & 0x08) != 0)
				{
					// Guitar Pro 5 stores a bit mask; 3 and 4 store the Slide code itself as a
					// signed byte.
					effects.Slide = major == 5 ? SlideFromFlags(ReadByte()) : (Slide)ReadSignedByte();
				}
				if ((flags2 & 0x10) != 0)
				{
					int harmonic = ReadSignedByte();
					// Only Guitar Pro 5 harmonic kinds 2 and 3 carry extra bytes, three and one.
					if (major == 5 && harmonic == 2)
					{
						Skip(3);
					}
					else if (major == 5 && harmonic == 3)
					{
						Skip(1);
					}
				}
				if ((flags2 & 0x20) != 0)
				{
					Skip(2); // trill
				}
				return effects;
			}

			static Slide SlideFromFlags(int flags)
			{
				// The lowest set bit wins: 0x06 gives LegatoSlide, not OutDownward.
				if ((flags & 0x01) != 0) return Slide.ShiftSlide;
				if ((flags & 0x02) != 0) return Slide.LegatoSlide;
				if ((flags & 0x04) != 0) return Slide.OutDownward;
				if ((flags & 0x08) != 0) return Slide.OutUpward;
				if ((flags & 0x10) != 0) return Slide.IntoFromBelow;
				if ((flags & 0x20) != 0) return Slide.IntoFromAbove;
				return Slide.None;
			}

			BendEffect ReadBend()
			{
				// A bend takes 9 bytes before its points, then 9 bytes per point.
				BendEffect bend = new BendEffect { Type = (BendType)ReadSignedByte(), Value = ReadInt() };
				int count = ReadInt();
				if (count < 0 || count > 128)
				{
					throw new InvalidDataException("bad bend point count " + count);
				}
				bend.Points = new BendPoint[count];
				for (int i = 0; i < count; i++)
				{
					bend.Points[i] = new BendPoint { Position = ReadInt(), Value = ReadInt() };
					ReadBool(); // vibrato
				}
				return bend;
			}

			// Primitives: little-endian; strings in Latin-1.

			int ReadByte() { return input.ReadByte(); }
			/// <summary>
			/// BinaryReader reads little-endian and throws EndOfStreamException when the stream
			/// ends.
			/// </summary>
			int ReadSignedByte() { return input.ReadSByte(); }
			bool ReadBool() { return input.ReadByte() != 0; }
			int ReadShort() { return input.ReadInt16(); }
			int ReadInt() { return input.ReadInt32(); }

			void Skip(int count)
			{
				// ReadBytes returns fewer bytes at the end of the stream rather than throwing, so
				// the count is checked.
				if (input.ReadBytes(count).Length != count)
				{
					throw new EndOfStreamException();
				}
			}

			/// <summary>
			/// A byte length, then a field of size bytes (the text in its first length bytes).
			/// </summary>
			string ReadByteSizeString(int size)
			{
				int length = ReadByte();
				byte[] field = input.ReadBytes(size);
				if (field.Length != size)
				{
					throw new EndOfStreamException();
				}
				// The whole field is consumed, and a length above it is capped: length 40 in a
				// 30-byte field gives 30 characters.
				return Encoding.Latin1.GetString(field, 0, Math.Min(length, size));
			}

			/// <summary>
			/// An int field size, then a byte length and the text.
			/// </summary>
			string ReadIntByteSizeString()
			{
				// The int counts the length byte too: a stored 6 means a length byte and a 5-byte
				// field.
				int size = ReadInt() - 1;
				if (size < 0 || size > 65536)
				{
					throw new InvalidDataException("bad string size");
				}
				return ReadByteSizeString(size);
			}

			/// <summary>
			/// An int length, then the text.
			/// </summary>
			string ReadIntSizeString()
			{
				// No length byte and no padding, unlike the two formats above.
				int length = ReadInt();
				if (length < 0 || length > 65536)
				{
					throw new InvalidDataException("bad string length");
				}
				byte[] text = input.ReadBytes(length);
				if (text.Length != length)
				{
					throw new EndOfStreamException();
				}
				return Encoding.Latin1.GetString(text);
			}
		}
	}
}
