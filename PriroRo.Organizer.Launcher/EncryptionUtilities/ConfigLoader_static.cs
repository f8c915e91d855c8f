/*
 * Turns encrypted or plain configuration documents into the fields of a LicenseState, and declares
 * several fixed-layout structs for native marshalling. Each byte-based loader copies its input
 * into a MemoryStream, has a fresh ConfigLoader decrypt it, rewinds a second stream over the
 * plaintext and builds a ConfigHost from it. The Load* methods hand that host to Load, while
 * ApplyState hands it to ApplyDocument. ApplyDocument reads one section key by key and falls back
 * to fixed defaults when a value is missing or fails to parse. The Try* wrappers catch every
 * failure and reset KeyMaterialValue to a new KeyMaterial, first clearing the old provider.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Timers;

namespace EncryptionUtilities
{
	internal sealed partial class ConfigLoader
	{
		internal sealed partial class LicenseState
		{
			/// <summary>
			/// Reads one section of the decrypted document into this instance. Each setting has its
			/// own try block, so a bad value only resets that one setting. Flag58 must be parsed
			/// before EncodedKey is chosen. Import and the Base64 read of the key sit outside any
			/// try, so their exceptions leave the method and skip every setting after them.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void ApplyDocument(ConfigHost b)
			{
				ConfigSection section = b.GetRoot().GetSection(TextResources.StringTable.GetString(50704));
				try
				{
					// Flag61 is assigned only for a non-empty value, so a missing or empty value
					// keeps its previous value instead of falling back to a default. bool.Parse
					// accepts "true" or "false" in any case; other text throws and the catch sets
					// false.
					if (section.GetValue(TextResources.StringTable.GetString(48702)) != null && section.GetValue(TextResources.StringTable.GetString(48702)).Length > 0)
					{
						Flag61 = bool.Parse(section.GetValue(TextResources.StringTable.GetString(48702)));
					}
				}
				catch
				{
					Flag61 = false;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(48744)) != null)
					{
						// The value is read as fixed-width digits: characters 0–3 are the year,
						// 4–5 the month and 6–7 the day. A shorter string, non-digits or an
						// impossible day throw, and the empty catch leaves CreatedAt unchanged.
						string year = section.GetValue(TextResources.StringTable.GetString(48744)).Substring(0, 4);
						string month = section.GetValue(TextResources.StringTable.GetString(48744)).Substring(4, 2);
						string day = section.GetValue(TextResources.StringTable.GetString(48744)).Substring(6, 2);
						CreatedAt = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
					}
				}
				catch
				{
				}
				KeyMaterialValue.Import(section.GetValue(TextResources.StringTable.GetString(47606)));
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49756)) != null)
					{
						Flag60 = bool.Parse(section.GetValue(TextResources.StringTable.GetString(49756)));
					}
					else
					{
						Flag60 = false;
					}
				}
				catch
				{
					Flag60 = false;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(48546)) != null)
					{
						AutoConnect = bool.Parse(section.GetValue(TextResources.StringTable.GetString(48546)));
					}
					else
					{
						AutoConnect = false;
					}
				}
				catch
				{
					AutoConnect = false;
				}
				try
				{
					// AllowOffline, AllowNetworkCheck and CheckClock default to true, both when
					// the key is absent and when its text fails to parse. Flag58 also defaults to
					// true; the other boolean settings default to false.
					if (section.GetValue(TextResources.StringTable.GetString(48584)) != null)
					{
						AllowOffline = bool.Parse(section.GetValue(TextResources.StringTable.GetString(48584)));
					}
					else
					{
						AllowOffline = true;
					}
				}
				catch
				{
					AllowOffline = true;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(48622)) != null)
					{
						AllowNetworkCheck = bool.Parse(section.GetValue(TextResources.StringTable.GetString(48622)));
					}
					else
					{
						AllowNetworkCheck = true;
					}
				}
				catch
				{
					AllowNetworkCheck = true;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(48664)) != null)
					{
						CheckClock = bool.Parse(section.GetValue(TextResources.StringTable.GetString(48664)));
					}
					else
					{
						CheckClock = true;
					}
				}
				catch
				{
					CheckClock = true;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49806)) != null)
					{
						Flag62 = bool.Parse(section.GetValue(TextResources.StringTable.GetString(49806)));
					}
					else
					{
						Flag62 = false;
					}
				}
				catch
				{
					Flag62 = false;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49860)) != null)
					{
						// Enum.Parse matches a member name or a numeric string, and a number is
						// accepted even when no member has that value. An unknown name throws and
						// falls back to Trial_Days.
						AuthMode = (LicenseModels.AuthenticationMode)Enum.Parse(typeof(LicenseModels.AuthenticationMode), section.GetValue(TextResources.StringTable.GetString(49860)));
					}
					else
					{
						AuthMode = LicenseModels.AuthenticationMode.Trial_Days;
					}
				}
				catch
				{
					AuthMode = LicenseModels.AuthenticationMode.Trial_Days;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49910)) != null)
					{
						// Convert.ToInt32 throws for non-numeric or out-of-range text, and the
						// catch substitutes 1.
						Edition = Convert.ToInt32(section.GetValue(TextResources.StringTable.GetString(49910)));
					}
					else
					{
						Edition = 1;
					}
				}
				catch
				{
					Edition = 1;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49542)) != null)
					{
						Flag57 = bool.Parse(section.GetValue(TextResources.StringTable.GetString(49542)));
					}
					else
					{
						Flag57 = false;
					}
				}
				catch
				{
					Flag57 = false;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49604)) != null)
					{
						Flag58 = bool.Parse(section.GetValue(TextResources.StringTable.GetString(49604)));
					}
					else
					{
						Flag58 = true;
					}
				}
				catch
				{
					Flag58 = true;
				}
				// Flag58 chooses where the key comes from. When it is false, the key is Base64
				// text from the section, and a missing or malformed value throws out of this
				// method. When it is true, a newly constructed KeyMaterial supplies the bytes.
				if (!Flag58)
				{
					EncodedKey = Convert.FromBase64String(section.GetValue(TextResources.StringTable.GetString(50740)));
				}
				else
				{
					EncodedKey = new KeyMaterial().GetKeyBytes();
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49676)) != null)
					{
						Flag59 = bool.Parse(section.GetValue(TextResources.StringTable.GetString(49676)));
					}
					else
					{
						Flag59 = false;
					}
				}
				catch
				{
					Flag59 = false;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49232)) != null)
					{
						// LicensedSeats defaults to 1 and Number07 to 5 when the value is missing
						// or unparsable.
						LicensedSeats = Convert.ToInt32(section.GetValue(TextResources.StringTable.GetString(49232)));
					}
					else
					{
						LicensedSeats = 1;
					}
				}
				catch
				{
					LicensedSeats = 1;
				}
				try
				{
					if (section.GetValue(TextResources.StringTable.GetString(49280)) != null)
					{
						Number07 = Convert.ToInt32(section.GetValue(TextResources.StringTable.GetString(49280)));
					}
					else
					{
						Number07 = 5;
					}
				}
				catch
				{
					Number07 = 5;
				}
				try
				{
					// If GetValue returns null, Notes becomes null; "" is assigned only when the
					// call throws.
					Notes = section.GetValue(TextResources.StringTable.GetString(50660));
				}
				catch
				{
					Notes = "";
				}
				try
				{
					// Document is cleared first, so any failure below leaves it null rather than
					// holding the previous document.
					Document = null;
					if (section.GetValue(TextResources.StringTable.GetString(50788)) != null)
					{
						string encodedDocument = section.GetValue(TextResources.StringTable.GetString(50788));
						// The embedded document is stored as three-digit decimal groups, one per
						// byte, so "072101" yields bytes 72 and 101. Integer division drops a
						// trailing group shorter than three characters. A group above 255 or
						// containing non-digits makes Convert.ToByte throw, which leaves Document
						// null.
						byte[] documentBytes = new byte[encodedDocument.Length / 3];
						for (int i = 0; i < documentBytes.Length; i++)
						{
							string digits = encodedDocument.Substring(i * 3, 3);
							documentBytes[i] = Convert.ToByte(digits);
						}
						MemoryStream memoryStream = new MemoryStream();
						memoryStream.Write(documentBytes, 0, documentBytes.Length);
						// Rewound so ConfigHost reads from the first byte rather than from the
						// end, where Write left the position.
						memoryStream.Position = 0L;
						Document = new ConfigHost(memoryStream);
					}
				}
				catch
				{
				}
				try
				{
					// Cleared before parsing. If the value is null, Split throws and the catch
					// leaves CustomValues empty rather than stale.
					CustomValues.Clear();
					string customText = section.GetValue(TextResources.StringTable.GetString(47742));
					// Elements are taken as key, value pairs, and parts.Length / 2 drops an
					// unpaired last element, so "a|1|b|2|c" adds two entries. Each key and value
					// goes through the same two Replace steps. An exception part-way keeps the
					// entries already added.
					string[] parts = customText.Split('|');
					for (int j = 0; j < parts.Length / 2; j++)
					{
						CustomValues.Add(parts[j * 2].Replace(TextResources.StringTable.GetString(47704), TextResources.StringTable.GetString(47698)).Replace(TextResources.StringTable.GetString(47720), TextResources.StringTable.GetString(9666)), parts[j * 2 + 1].Replace(TextResources.StringTable.GetString(47704), TextResources.StringTable.GetString(47698)).Replace(TextResources.StringTable.GetString(47720), TextResources.StringTable.GetString(9666)));
					}
				}
				catch
				{
				}
			}

			/// <summary>
			/// Decrypts an in-memory image and passes the resulting host to Load. Unlike
			/// LoadFromFile, it does not resolve any path settings afterwards, because there is no
			/// file path to resolve them against.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void LoadFromBytes(byte[] b)
			{
				MemoryStream memoryStream = new MemoryStream();
				memoryStream.Write(b, 0, b.Length);
				ConfigLoader configLoader = new ConfigLoader();
				byte[] decrypted = configLoader.DecryptStream(memoryStream, true);
				MemoryStream memoryStream2 = new MemoryStream(decrypted.Length);
				memoryStream2.Position = 0L;
				memoryStream2.Write(decrypted, 0, decrypted.Length);
				// The first rewind happens on an empty stream. This second rewind is the one that
				// lets ConfigHost read the plaintext from its start.
				memoryStream2.Position = 0L;
				ConfigHost configHost = new ConfigHost(memoryStream2);
				memoryStream2.Close();
				Load(configHost);
			}

			/// <summary>
			/// Reads the whole file, decrypts it the same way as LoadFromBytes and runs Load. It
			/// then rewrites each non-empty path setting through ResolvePath using the file's own
			/// path.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void LoadFromFile(string b)
			{
				FileStream fileStream = new FileStream(b, FileMode.Open, FileAccess.Read);
				fileStream.Position = 0L;
				byte[] fileBytes = new byte[fileStream.Length];
				fileStream.Read(fileBytes, 0, fileBytes.Length);
				fileStream.Close();
				byte[] content = fileBytes;
				MemoryStream memoryStream = new MemoryStream();
				memoryStream.Write(content, 0, content.Length);
				ConfigLoader configLoader = new ConfigLoader();
				byte[] decrypted = configLoader.DecryptStream(memoryStream, true);
				MemoryStream memoryStream2 = new MemoryStream(decrypted.Length);
				memoryStream2.Position = 0L;
				memoryStream2.Write(decrypted, 0, decrypted.Length);
				memoryStream2.Position = 0L;
				ConfigHost configHost = new ConfigHost(memoryStream2);
				memoryStream2.Close();
				Load(configHost);
				// Resolution has to follow Load, which fills these fields. Each call receives the
				// loaded value and the license file path b, and empty settings are skipped and
				// stay empty.
				if (BackupToken.Length > 0)
				{
					BackupToken = ResolvePath(b, BackupToken);
				}
				if (PrimaryToken.Length > 0)
				{
					PrimaryToken = ResolvePath(b, PrimaryToken);
				}
				if (PublicKeyPath.Length > 0)
				{
					PublicKeyPath = ResolvePath(b, PublicKeyPath);
				}
				if (CertificatePath.Length > 0)
				{
					CertificatePath = ResolvePath(b, CertificatePath);
				}
				if (KnownHostsPath.Length > 0)
				{
					KnownHostsPath = ResolvePath(b, KnownHostsPath);
				}
				if (HomeDirectory.Length > 0)
				{
					HomeDirectory = ResolvePath(b, HomeDirectory);
				}
			}

			/// <summary>
			/// Same pipeline as LoadFromBytes. buffer and content refer to the same array as b, so
			/// no copy is made.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void LoadFromBuffer(byte[] b)
			{
				byte[] buffer = b;
				byte[] content = buffer;
				MemoryStream memoryStream = new MemoryStream();
				memoryStream.Write(content, 0, content.Length);
				ConfigLoader configLoader = new ConfigLoader();
				byte[] decrypted = configLoader.DecryptStream(memoryStream, true);
				MemoryStream memoryStream2 = new MemoryStream(decrypted.Length);
				memoryStream2.Position = 0L;
				memoryStream2.Write(decrypted, 0, decrypted.Length);
				memoryStream2.Position = 0L;
				ConfigHost configHost = new ConfigHost(memoryStream2);
				memoryStream2.Close();
				Load(configHost);
			}

			/// <summary>
			/// When c is true, b is an outer encrypted document whose section carries a Base64
			/// payload and salt. The payload is verified against d's key provider and, if it
			/// passes, applied by a recursive call with c false. When c is false, b is decrypted
			/// directly and applied through ApplyDocument.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void ApplyState(byte[] b, bool c, LicenseState d)
			{
				if (c)
				{
					MemoryStream memoryStream = new MemoryStream();
					memoryStream.Write(b, 0, b.Length);
					ConfigLoader configLoader = new ConfigLoader();
					byte[] decrypted = configLoader.DecryptStream(memoryStream, true);
					MemoryStream memoryStream2 = new MemoryStream(decrypted.Length);
					memoryStream2.Position = 0L;
					memoryStream2.Write(decrypted, 0, decrypted.Length);
					memoryStream2.Position = 0L;
					ConfigHost configHost = new ConfigHost(memoryStream2);
					memoryStream2.Close();
					ConfigSection section = configHost.GetRoot().GetSection(TextResources.StringTable.GetString(50828));
					byte[] payload = Convert.FromBase64String(section.GetValue(TextResources.StringTable.GetString(50876)));
					byte[] salt = Convert.FromBase64String(section.GetValue(TextResources.StringTable.GetString(50906)));
					// Verification uses d's provider, but a failure clears and replaces this
					// instance's KeyMaterialValue; when d is this instance, the two are the same
					// object.
					if (KeyMaterial.Verify(d.KeyMaterialValue.GetProvider(), payload, salt))
					{
						ApplyState(payload, false, d);
					}
					else
					{
						if (KeyMaterialValue != null && KeyMaterialValue.GetProvider() != null)
						{
							KeyMaterialValue.GetProvider().Clear();
						}
						KeyMaterialValue = new KeyMaterial();
					}
					// This runs after the recursive call, which stored false. So the final value
					// is true whenever c was true, including after a failed verification.
					Flag04 = c;
				}
				else
				{
					MemoryStream memoryStream3 = new MemoryStream();
					memoryStream3.Write(b, 0, b.Length);
					ConfigLoader configLoader2 = new ConfigLoader();
					byte[] decrypted2 = configLoader2.DecryptStream(memoryStream3, true);
					MemoryStream memoryStream4 = new MemoryStream(decrypted2.Length);
					memoryStream4.Position = 0L;
					memoryStream4.Write(decrypted2, 0, decrypted2.Length);
					memoryStream4.Position = 0L;
					ConfigHost stateHost = new ConfigHost(memoryStream4);
					memoryStream4.Close();
					ApplyDocument(stateHost);
					Flag04 = c;
				}
			}

			/// <summary>
			/// Decrypts b into a ConfigHost and returns it without changing any field of this
			/// instance; ReadDocument calls it after reading a file.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public ConfigHost DecodeDocument(byte[] b)
			{
				MemoryStream memoryStream = new MemoryStream();
				memoryStream.Write(b, 0, b.Length);
				ConfigLoader configLoader = new ConfigLoader();
				byte[] decrypted = configLoader.DecryptStream(memoryStream, true);
				MemoryStream memoryStream2 = new MemoryStream(decrypted.Length);
				memoryStream2.Position = 0L;
				memoryStream2.Write(decrypted, 0, decrypted.Length);
				memoryStream2.Position = 0L;
				ConfigHost result = new ConfigHost(memoryStream2);
				return result;
			}

			/// <summary>
			/// Reads a file and runs ApplyState. Any exception, from a missing file to failed
			/// decryption or Import, discards the key material by clearing its provider and
			/// installing a new KeyMaterial. Settings that ApplyDocument assigned before the
			/// failure are not rolled back.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void TryLoadFile(string b, bool c, LicenseState d)
			{
				try
				{
					FileStream fileStream = new FileStream(b, FileMode.Open, FileAccess.Read);
					fileStream.Position = 0L;
					byte[] fileBytes = new byte[fileStream.Length];
					fileStream.Read(fileBytes, 0, fileBytes.Length);
					fileStream.Close();
					ApplyState(fileBytes, c, d);
				}
				catch
				{
					if (KeyMaterialValue != null && KeyMaterialValue.GetProvider() != null)
					{
						KeyMaterialValue.GetProvider().Clear();
					}
					KeyMaterialValue = new KeyMaterial();
				}
			}

			/// <summary>
			/// Same recovery as TryLoadFile, applied to in-memory input.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void TryLoadBytes(byte[] b, bool c, LicenseState d)
			{
				try
				{
					ApplyState(b, c, d);
				}
				catch
				{
					if (KeyMaterialValue != null && KeyMaterialValue.GetProvider() != null)
					{
						KeyMaterialValue.GetProvider().Clear();
					}
					KeyMaterialValue = new KeyMaterial();
				}
			}

			/// <summary>
			/// Returns the decrypted document from a file without loading it into this instance.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public ConfigHost ReadDocument(string b)
			{
				FileStream fileStream = new FileStream(b, FileMode.Open, FileAccess.Read);
				fileStream.Position = 0L;
				byte[] fileBytes = new byte[fileStream.Length];
				fileStream.Read(fileBytes, 0, fileBytes.Length);
				fileStream.Close();
				return DecodeDocument(fileBytes);
			}

			/// <summary>
			/// Builds a ConfigHost directly from b with no decryption and runs Load. It then passes
			/// the same b to ResolvePath for each non-empty path setting, as LoadFromFile does with
			/// its file path.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void LoadFromText(string b)
			{
				Load(new ConfigHost(b));
				if (BackupToken.Length > 0)
				{
					BackupToken = ResolvePath(b, BackupToken);
				}
				if (PrimaryToken.Length > 0)
				{
					PrimaryToken = ResolvePath(b, PrimaryToken);
				}
				if (PublicKeyPath.Length > 0)
				{
					PublicKeyPath = ResolvePath(b, PublicKeyPath);
				}
				if (CertificatePath.Length > 0)
				{
					CertificatePath = ResolvePath(b, CertificatePath);
				}
				if (KnownHostsPath.Length > 0)
				{
					KnownHostsPath = ResolvePath(b, KnownHostsPath);
				}
				if (HomeDirectory.Length > 0)
				{
					HomeDirectory = ResolvePath(b, HomeDirectory);
				}
			}
		}

		/// <summary>
		/// C# structs are laid out sequentially by default, so when marshalled the field order sets
		/// the native layout; reordering or retyping fields changes it. Each time is split into Low
		/// and High 32-bit halves, which combine as ((ulong)High &lt;&lt; 32) | Low.
		/// </summary>
		private struct FileStatBlock
		{
			public uint CreationTimeLow;

			public uint CreationTimeHigh;

			public char ShortNameFirstChar;

			public char ShortNameSecondChar;

			public byte FirstFlags;

			public byte SecondFlags;

			public uint AccessTimeLow;

			public uint AccessTimeHigh;

			public uint WriteTimeLow;

			public uint WriteTimeHigh;

			public ItemLink Item;

			public uint SizeLow;

			public IntPtr Reserved;
		}

		private struct ResourcePair
		{
			public FirstLink First;

			public SecondLink Second;

			public IntPtr Token;
		}

		internal struct NativeFindData
		{
			public IntPtr Reserved0;

			public int FileAttributes;

			/// <summary>
			/// ByValTStr embeds a fixed 260-character buffer inline, and the marshaller truncates
			/// longer strings when copying out.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string FileName;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
			public string AlternateFileName;

			public uint FileSizeHigh;

			/// <summary>
			/// Fixed 8-element inline array; when marshalled, the managed array must match that
			/// declared length.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public byte[] Padding;

			public int Tag;

			public uint FileSizeLow;

			public uint Reserved1;

			public IntPtr Handle;

			public FileHandleInfo CreationTime;

			public FileHandleInfo LastAccessTime;

			public FileHandleInfo LastWriteTime;

			/// <summary>
			/// A bool field marshals as a 4-byte BOOL by default, not as a single byte, which
			/// affects the offsets of the fields after it.
			/// </summary>
			public bool IsDirectory;

			public FileHandleInfo ChangeTime;

			public FileHandleInfo ExtraTime;

			public int Flags;

			public int Index;
		}

		internal struct ShortNameBuffer
		{
			/// <summary>
			/// A 16-character inline string buffer. FileHandleInfo embeds two of these, so each
			/// FileHandleInfo carries both strings inline rather than as pointers.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string Value;
		}

		internal struct FileHandleInfo
		{
			public IntPtr Handle;

			public ShortNameBuffer ShortName;

			public ShortNameBuffer LongName;

			public int Size;
		}
	}
}
