/*
 * Static helpers that turn binary data into text and back (hex, base32, and base64 inside XML
 * elements), store RSA key parameters as XML, sign and verify SHA-1 digests with RSA, wrap a
 * symmetric key and IV under RSA, and encrypt settings tables or strings with a symmetric
 * algorithm. EncodeBytes and DecodeText choose between the base32 and hex codecs by format, and
 * every text decoder first passes its input through StripCharacters. The two static flags are
 * shared state: UseCspOnly steers CreateRsaProvider, and SuppressErrors decides whether
 * DeleteFileQuietly traces or rethrows. The symmetric helpers expect Key and IV to be set first,
 * either directly or through UnwrapSymmetricKey.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

internal static class CryptoHelpers
{
	/// <summary>
	/// When true, DeleteFileQuietly swallows delete failures and writes them to the trace instead
	/// of rethrowing; it starts out true.
	/// </summary>
	public static bool SuppressErrors { get; set;} = true;
	/// <summary>
	/// When true, CreateRsaProvider skips the plain constructor and goes straight to the machine
	/// key store provider, which only works on Windows.
	/// </summary>
	public static bool UseCspOnly { get; set;}

	/*
	 * Calculates the checksum for a given string
	 */
	public static string HashBucket(string line) {
		// A null line maps to the bucket "0" instead of throwing.
		if (line==null) {
			return "0";
		}
		int checksum = HashString(line);
		// The remainder keeps the sign of the hash, so Math.Abs folds negative hashes into the
		// same non-negative range below the modulus.
		checksum = Math.Abs(checksum%IntConstants.xsy(25));
		return checksum.ToString(CultureInfo.InvariantCulture);
	}

	/*
	 * Removes every character listed in validSymbols from a string
	 */
	public static string StripCharacters(string line, string validSymbols) {
		if(line==null) {
			return null;
		}
		StringBuilder res = new StringBuilder(); 
		string tmp = line; 
		for(int i=0; i<tmp.Length; i++) { 
			char c = tmp[i]; 
			// A character is kept only when validSymbols does not contain it, so "a b" with " "
			// gives "ab"; validSymbols must not be null when line is not.
			if (validSymbols.IndexOf(c) < 0) { 
				res.Append(c); 
			} 
		}; 
		return res.ToString();
	}
	/* Reader and writer classes */

	/*
	 * Read & write base64 encoded binary data to XML.
	 */
	public static byte[] ReadBase64Element(XmlReader reader) {
		// Reads the current element's text whatever its name and removes the characters in the
		// resource set before decoding.
		string content = reader.ReadElementString();
		return Convert.FromBase64String(StripCharacters(content, StringResources.xss(36553)));
	}
	public static byte[] ReadNamedBase64Element(XmlReader reader, string name) {
		// Like ReadBase64Element, but ReadElementString(name) also requires the element to have
		// the given name.
		string content = reader.ReadElementString(name);
		return Convert.FromBase64String(StripCharacters(content, StringResources.xss(36566)));
	}
	public static void WriteBase64Element(XmlWriter writer, string name, byte[] data) {
		writer.WriteElementString(name, Convert.ToBase64String(data));
	}
		
	/*
	 * Write and read RSA keys as XML
	 */
	public static void WriteRsaParameters(RSACryptoServiceProvider RSA, XmlWriter writer, string startTag, bool includePrivateParameters) {
		// Asking for private parameters from a key that holds only the public part makes the
		// export throw.
		RSAParameters p = RSA.ExportParameters(includePrivateParameters);
		writer.WriteStartElement(startTag);
		WriteBase64Element(writer, StringResources.xss(36516), p.Modulus);
		WriteBase64Element(writer, StringResources.xss(36563), p.Exponent);
		// The private CRT components are written only on request, so the public form holds just
		// modulus and exponent.
		if (includePrivateParameters) {
			WriteBase64Element(writer, StringResources.xss(36524), p.P);
			WriteBase64Element(writer, StringResources.xss(36532), p.Q);
			WriteBase64Element(writer, StringResources.xss(36526), p.DP);
			WriteBase64Element(writer, StringResources.xss(36521), p.DQ);
			WriteBase64Element(writer, StringResources.xss(36534), p.InverseQ);
			WriteBase64Element(writer, StringResources.xss(36543), p.D);
		}
		writer.WriteEndElement();
	}
	public static void ReadRsaParameters(RSACryptoServiceProvider RSA, XmlReader reader, string endTag) {
		RSAParameters tmp = new RSAParameters();
		// The wrapper element named by endTag is consumed here as a start tag; its children are
		// then matched by name, in any order, until the first node that is not a start element.
		reader.ReadStartElement(endTag);
		while (reader.IsStartElement()) {
			string name = reader.Name;
			if (name == StringResources.xss(36537)) {
				tmp.Modulus = ReadBase64Element(reader);
			} else if (name == StringResources.xss(36481)) {
				tmp.Exponent = ReadBase64Element(reader);
			} else if (name == "D") {
				tmp.D = ReadBase64Element(reader);
			} else if (name == "P") {
				tmp.P = ReadBase64Element(reader);
			} else if (name == "Q") {
				tmp.Q = ReadBase64Element(reader);
			} else if (name == StringResources.xss(36499)) {
				tmp.DP = ReadBase64Element(reader);
			} else if (name == StringResources.xss(36510)) {
				tmp.DQ = ReadBase64Element(reader);
			} else if (name == StringResources.xss(36490)) {
				tmp.InverseQ = ReadBase64Element(reader);
			} else {
				string msg = StringResources.xss(36505);
				// Any unknown child stops the read before ImportParameters, so a partly read key
				// is never imported.
				throw new InvalidOperationException(string.Format(msg, reader.Name));
			}
		}
		reader.ReadEndElement();
		// Only the fields that were read are set; a public-only element leaves the private fields
		// null and imports a public key.
		RSA.ImportParameters(tmp);
	}
	/* 
	 * Convert binary to hex text and back
	 */
	public static string ToHexString(byte[] data) {
		StringBuilder s = new StringBuilder();
		for (int i = 0; i < data.Length; i++) {
			if (i > 0) {
				// A separator is added before every even index except 0, so bytes come out in
				// pairs; three bytes give pair, separator, single byte.
				if (i % 2 == 0) {
					s.Append(StringResources.xss(36477));
				}
			}
			s.Append(data[i].ToString(StringResources.xss(36479), CultureInfo.InvariantCulture));
		}
		return s.ToString();
	}
	public static byte[] FromHexString(string stream) {
		// Characters in the resource set are removed first; what remains must be an even number of
		// hex digits, or FormatException is thrown.
		string data = StripCharacters(stream, StringResources.xss(36474));
		if ((data==null) || (data.Length % 2 !=0)) { 
			throw new FormatException(StringResources.xss(36416)); 
		}
		// Two digits make one byte, so 8 digits give 4 bytes.
		byte[] ret = new byte[PassThrough(data.Length / 2)]; 
		int curindex = 0;
		for (int start = 0; start < data.Length; start += 2) {
			string num = data.Substring(start, 2);
			// Byte.Parse throws FormatException for any pair that is not hex.
			ret[curindex] = Byte.Parse(num, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			curindex += 1;
		}
		return ret;
	}
	/*
	 * Convert Binary to Base32 strings and vice versa
	 */
	public static string ToBase32String(byte[] data) {
		// Bits are packed least significant first, 5 at a time; curbit minus 5 is the bit offset
		// of the next chunk inside data[i]. For the single byte 0xFF, the else branch takes the
		// low 5 bits (31), curbit becomes 10, and the first branch takes the top 3 bits (7),
		// giving two characters.
		int curbit = 5;
		byte curval = 0;
		StringBuilder returnval = new StringBuilder();
		for (int i = 0; i < data.Length; ) {
			if (curbit > 8) {
				// The chunk crosses a byte boundary: the high bits of data[i] form its low part,
				// and the low bits of the next byte, when there is one, fill the rest.
				curval = (byte) (data[i++] >> (curbit - 5));
				if (i != data.Length) {
					curval = (byte) (((byte) (data[i] << (16 - curbit))) >> 3 | curval);
				}
				curbit -= 3;
			} else if (curbit == 8) {
				curval = (byte) (data[i++] >> 3);
				curbit -= 3;
			} else {
				curval = (byte) (((byte) (data[i] << (8 - curbit))) >> 3);
				curbit += 5;
			}
			returnval.Append(StringResources.xss(36443)[curval]);
			int g = returnval.Length + 1;
			// Adds '=' after every fourth character. For example, at length 4, g is 5, so the
			// output becomes four characters then '='.
			if ((g % 5)==0) {
				returnval.Append('=');  
			}
		}
		// Drops a separator left at the very end, so the output never ends with '='.
		if ((returnval.Length>0)&&(returnval[returnval.Length-1]=='=')) {
			returnval.Remove(returnval.Length-1,1);
		}
		return returnval.ToString();
	}
	public static byte[] FromBase32String(string data) {
		data = StripCharacters(data, StringResources.xss(36356));
		data = data.ToUpper();
		// Every character carries 5 bits and the length rounds down, so 2 characters give 1 byte
		// and 8 characters give 5 bytes.
		int returnLen = data.Length * 5 / 8;
		byte[] returnval = new byte[returnLen];
		if (data.Length < 3) {
			// Two characters fill a single byte straight from both alphabet indices: 31 | 7 << 5
			// gives 0xFF, mirroring the ToBase32String example.
			returnval[0] = (byte)(StringResources.xss(36354).IndexOf(data[0]) | StringResources.xss(36354).IndexOf(data[1]) << 5);
			return returnval;
		}
		int tmp = StringResources.xss(36354).IndexOf(data[0]) | StringResources.xss(36354).IndexOf(data[1]) << 5;
		int bits = 10;
		int index = 2;
		// Each output byte takes the low 8 bits of the accumulator, then more 5-bit indices are
		// shifted in above the leftover bits until 8 or more are held or the input runs out.
		for (int i = 0; i < returnval.Length; i++) {
			returnval[i] = (byte) tmp;
			tmp = tmp >> 8;
			bits -= 8;
			for (; (bits < 8)&&(index < data.Length); bits += 5) {
				tmp = tmp|(StringResources.xss(36354).IndexOf(data[index++])<<bits);
			}
		}
		return returnval;
	}
	/*
	 * General functions for converting Binary to Hex or Base32
	 */
	public static string EncodeBytes(byte[] data, EncodingFormat format) {
		// Only Base32StreamModBase32 selects base32; every other format value uses hex.
		if (format == EncodingFormat.Base32StreamModBase32) {
			return ToBase32String(data);
		} else {
			return ToHexString(data);
		}
	}
	public static byte[] DecodeText(string data, EncodingFormat format) {
		if (format == EncodingFormat.Base32StreamModBase32) {
			return FromBase32String(data);
		} else {
			return FromHexString(data);
		}
	}
	/*
	 * Generate and verify signed hashes
	 */
	public static RSACryptoServiceProvider CreateRsaProvider() {
		RSACryptoServiceProvider ret = null;
		if (!UseCspOnly) {
			try {
				// The key size comes from IntConstants; any failure here is swallowed and left to
				// the CSP path below.
				ret = new RSACryptoServiceProvider(IntConstants.xsy(34));
			} catch {}
		}
		if (ret == null) {
			// This is reached when UseCspOnly is set or the plain constructor failed, and the
			// machine key store path needs Windows.
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				throw new InvalidOperationException(StringResources.xss(36835));
			CspParameters param = new CspParameters();
			// Keys are kept in the computer's key store rather than the current user's profile.
			param.Flags = CspProviderFlags.UseMachineKeyStore;
			ret = new RSACryptoServiceProvider(IntConstants.xsy(34), param);
		}
		return ret;
	}
	public static byte[] SignSha1(RSACryptoServiceProvider RSA, byte[] data) {
		SHA1 Hash = SHA1.Create();
		byte[] DataHash = Hash.ComputeHash(data);
		// Only the SHA-1 digest is signed, not the data itself; VerifySha1 recomputes the same
		// digest, so both sides must hash identical bytes.
		byte[] hashvalue = RSA.SignHash(DataHash, (string)null);
		return hashvalue; 
	}
	public static bool VerifySha1(RSACryptoServiceProvider RSA, byte[] data, byte[] signature) {
		SHA1 Hash = SHA1.Create();
		byte[] DataHash = Hash.ComputeHash(data);
		return RSA.VerifyHash(DataHash, (string)null, signature);
	}
	/*
	 * Encrypt and decrypt the key and IV of a symmetric algorithm
	 */
	public static string WrapSymmetricKey(RSACryptoServiceProvider RSA, SymmetricAlgorithm symmetricAlgorithm) {
		using var stream = new MemoryStream();
		// Key and IV are encrypted separately with PKCS#1 v1.5 padding, so each must be at least
		// 11 bytes shorter than the RSA modulus.
		byte[] key = RSA.Encrypt(symmetricAlgorithm.Key, RSAEncryptionPadding.Pkcs1);
		byte[] iv = RSA.Encrypt(symmetricAlgorithm.IV, RSAEncryptionPadding.Pkcs1);
		// The layout is a 4-byte length, the encrypted key, a 4-byte length, then the encrypted
		// IV. With a 2048-bit RSA key that is 4+256+4+256 = 520 bytes before base64.
		stream.Write(BitConverter.GetBytes(key.Length), 0, 4);
		stream.Write(key, 0, key.Length);
		stream.Write(BitConverter.GetBytes(iv.Length), 0, 4);
		stream.Write(iv, 0, iv.Length);
		stream.Flush();
		return Convert.ToBase64String(stream.ToArray());
	}
	public static void UnwrapSymmetricKey(RSACryptoServiceProvider RSA, SymmetricAlgorithm symmetricAlgorithm, string data) {
		byte[] content = Convert.FromBase64String(data);
		using var stream = new MemoryStream(content);
		var bytes = new byte[4];
		// Fields are read back in the order WrapSymmetricKey wrote them, each length taken from
		// the data itself.
		stream.Read(bytes, 0, 4);
		int keylength = BitConverter.ToInt32(bytes, 0);
		byte[] keybytes = new byte[keylength];
		stream.Read(keybytes, 0, keylength);
		stream.Read(bytes, 0, 4);
		int ivlength = BitConverter.ToInt32(bytes, 0);
		byte[] ivbytes = new byte[ivlength];
		stream.Read(ivbytes, 0, ivbytes.Length);
		// Decrypt needs the private key, so the provider must hold the private parameters.
		symmetricAlgorithm.Key = RSA.Decrypt(keybytes, RSAEncryptionPadding.Pkcs1);
		symmetricAlgorithm.IV = RSA.Decrypt(ivbytes, RSAEncryptionPadding.Pkcs1);
	}
	/*
	 * Encrypt and decrypt a set of settings
	 */
	public static byte[] EncryptDictionary(SymmetricAlgorithm symmetricAlgorithm, Hashtable input) {
		using var memory_stream = new MemoryStream();
		// The XML writer writes into the CryptoStream. Closing the writer and then the crypto
		// stream flushes the final padded block, which must happen before ToArray copies the
		// buffer.
		using (var crypto_stream = new CryptoStream(memory_stream, symmetricAlgorithm.CreateEncryptor(), CryptoStreamMode.Write))
		using (var writer = new XmlTextWriter(crypto_stream, Encoding.UTF8)) {
			writer.WriteStartElement(StringResources.xss(36823));
			foreach (DictionaryEntry entry in input) {
				// Keys become element names, so each key's text must be a valid XML name; values
				// are stored as their ToString text and must not be null.
				writer.WriteElementString(entry.Key.ToString(), entry.Value.ToString());
			}
			writer.WriteEndElement();
			writer.Close();
			crypto_stream.Close();
		}
		memory_stream.Flush();
		return memory_stream.ToArray();
	}
	public static Hashtable DecryptDictionary(SymmetricAlgorithm symmetricAlgorithm, byte[] input) {
		var ret = new Hashtable();
		using var memory_stream = new MemoryStream(input);
		using var crypto_stream = new CryptoStream(memory_stream, symmetricAlgorithm.CreateDecryptor(), CryptoStreamMode.Read);
		using var reader = new XmlTextReader(crypto_stream, XmlNodeType.Element, null);
		reader.ReadStartElement(StringResources.xss(36830));
		while (reader.IsStartElement()) {
			// Every value comes back as a string, whatever type it had before; a repeated name
			// keeps the last value.
			ret[reader.Name] = reader.ReadElementString();
		}
		reader.ReadEndElement();
		return ret;
	}
	public static byte[] EncryptText(SymmetricAlgorithm symmetricAlgorithm, string input) {
		// The UTF-8 bytes are encrypted in a single TransformFinalBlock call, which adds the
		// padding without a stream; DecryptText reverses it with the same Key and IV.
		byte[] rgbIV = Encoding.UTF8.GetBytes(input);
		ICryptoTransform ict = symmetricAlgorithm.CreateEncryptor();
		byte[] data = ict.TransformFinalBlock(rgbIV, 0, rgbIV.Length);
		return data;
	}
	public static string DecryptText(SymmetricAlgorithm symmetricAlgorithm, byte[] input) {
		ICryptoTransform ict = symmetricAlgorithm.CreateDecryptor();
		byte[] data = ict.TransformFinalBlock(input, 0, input.Length);
		return Encoding.UTF8.GetString(data);
	}
	/*
	 * General support functions
	 */
	[Obsolete("BinaryFormatter is obsolete on .net 5")]
	internal static string LoadResourceForType(Assembly assembly, Type type) {
		string name = assembly.GetName().Name;
		// Two manifest resource names are tried in turn, both built from the assembly's simple
		// name.
		string tmp = name + StringResources.xss(36773);
		Stream input = assembly.GetManifestResourceStream(tmp);
		if (input == null) {
			tmp = name + StringResources.xss(36779);
			input = assembly.GetManifestResourceStream(tmp);
		}
		string output = null;
		if (input != null) {
			BinaryFormatter formatter = new BinaryFormatter();
			// The resource must deserialize to an object array whose second item is a Hashtable;
			// anything else leaves output null.
			object[] obj = formatter.Deserialize(input) as object[];
			if (obj != null) {
				Hashtable values = obj[1] as Hashtable;
				if (values != null) {
					foreach (DictionaryEntry current in values) {
						if (current.Key is string s) {
							s = s.Trim();
							// The first key that, once trimmed, starts with the type's full name
							// supplies the value; when several keys match, Hashtable order decides
							// which one wins.
							if (s.IndexOf(type.FullName) == 0) {
								output = current.Value as string;
								break;
							}
						}
					}
				}
			}
			input.Close();
		}
		return output;
	}
	internal static void DeleteFileQuietly(string filePath) {

		try {
			// A missing file is not an error.
			if (File.Exists(filePath)) {
				File.Delete(filePath);
			}
			return;

		} catch (Exception exception) {
			if (SuppressErrors) {
				var msg = string.Format(ErrorMessages.wbh, exception.Message, filePath);
				WriteTrace(ErrorMessages.wbi, msg);
				return;
			}
			throw;
		}
	}
	internal static void WriteTrace(string category, string message) {
		// Trace lines are written only when the process is not interactive, as for a service.
		if (!Environment.UserInteractive) {
			System.Diagnostics.Trace.WriteLine(category + StringResources.xss(36793) + message);
		}
	}
	internal static string GetAssemblyDirectory(LicenseContext context, Type type) {
		string appHome = null;
		if (context != null && type != null) {
			// At design time the type resolution service gives the assembly path. Otherwise the
			// code uses the type's assembly location, or the application base directory when no
			// type is given.
			if (context.GetService(typeof(ITypeResolutionService)) is ITypeResolutionService typeRes) {
				appHome = typeRes.GetPathOfAssembly(type.Assembly.GetName());
				appHome = Path.GetDirectoryName(appHome);
			}
		}
		if (appHome == null) {
			if (type == null) {
				appHome = AppDomain.CurrentDomain.BaseDirectory;
			} else {
				appHome = Path.GetDirectoryName(type.Assembly.Location);
			}
		}
		return appHome;
	}
	internal static int PassThrough(int length) {
		return length;
	}

	internal static bool ArraysEqual(byte[] a, byte[] b) {
		// The same reference, including both null, counts as equal; exactly one null does not.
		if (a == b) {
			return true;
		} else if ((a == null)||(b==null)) {
			return false;
		}
		if (a.Length != b.Length) {
			return false;
		}
		for (int i = 0; i < a.Length; i++) {
			if (a[i] != b[i])
				return false;
		}
		return true;
	}
	internal static ushort ComputeByteHash(byte[] s) {
        int hash = IntConstants.xsy(35);

        foreach (var c in s) {
            // Each byte is mixed in as hash * 33 xor byte, wrapping on overflow in unchecked
            // arithmetic.
            hash = ((hash << 5) + hash) ^ c;
        }
		hash = hash % IntConstants.xsy(10);
        return (ushort)hash;
    }
	static int HashString(string s) {
        int hash = IntConstants.xsy(35);

        // Uses the same mixing as ComputeByteHash, but over UTF-16 characters and with no
        // reduction; HashBucket applies the modulus afterwards.
        foreach (var c in s) {
            hash = ((hash << 5) + hash) ^ c;
        }
		return hash;
    }
}
