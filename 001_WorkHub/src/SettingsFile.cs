/*
 * Persists a Lics object as a fixed-layout binary file named setting.dat in the Bin folder under
 * App.paths. Write encodes each field into a block of fixed width, and Read consumes the same
 * blocks in the same order and reverses the encoding, so the two must agree on field order, block
 * sizes and per-field offsets. The layout is four 400-byte blocks, twenty-six 4-byte blocks, one
 * 1400-byte block and a final 4-byte block, 3108 bytes in all. Text fields store each character as
 * a three-digit decimal group, and single-digit fields as one such group.
 */
using Work_Hub;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using System.IO;

namespace Work_Hub
{
    public static class SettingsFile
    {
        /// <summary>
        /// The path is rebuilt on every access, so a later change to App.paths takes effect at
        /// once; with App.paths empty it becomes \Bin\setting.dat, which Windows resolves from the
        /// root of the current drive.
        /// </summary>
        private static string SettingsPath => App.paths + @"\Bin\setting.dat";

        /// <summary>
        /// Reads the settings file
        /// </summary>
        public static Lics Read()
        {
            // A missing file returns this fresh Lics unchanged. If a read fails midway, the catch
            // below returns it with the fields read so far filled in and the rest at their
            // defaults.
            Lics lics = new Lics();
            
            if (!File.Exists(SettingsPath))
                return lics;

            try
            {
                // Every read below consumes exactly the block that Write wrote for the same field,
                // so reordering or resizing any one of them shifts all later fields.
                using (FileStream fs = new FileStream(SettingsPath, FileMode.Open, FileAccess.Read))
                using (BinaryReader reader = new BinaryReader(fs, Encoding.Default))
                {
                    // Read all fields in exact order, decrypting as needed
                    lics.P1 = DecryptString(ReadFixedString(reader, 400), 22);
                    lics.P2 = DecryptString(ReadFixedString(reader, 400), 22);
                    lics.P3 = DecryptString(ReadFixedString(reader, 400), 22);
                    lics.P4 = DecryptString(ReadFixedString(reader, 400), 22);
                    // Each 4-byte block holds one three-digit group plus a zero pad byte. The
                    // offsets for P5 to P12 differ per field and are all 46 from P13 on, and each
                    // must equal the offset Write uses for that field.
                    lics.P5 = DecryptSingleChar(ReadFixedString(reader, 4), 66);
                    lics.P6 = DecryptSingleChar(ReadFixedString(reader, 4), 26);
                    lics.P7 = DecryptSingleChar(ReadFixedString(reader, 4), 88);
                    lics.P8 = DecryptSingleChar(ReadFixedString(reader, 4), 20);
                    lics.P9 = DecryptSingleChar(ReadFixedString(reader, 4), 25);
                    lics.P10 = DecryptSingleChar(ReadFixedString(reader, 4), 36);
                    lics.P11 = DecryptSingleChar(ReadFixedString(reader, 4), 71);
                    lics.P12 = DecryptSingleChar(ReadFixedString(reader, 4), 33);
                    lics.P13 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P14 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P15 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P16 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P17 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P18 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P19 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P20 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P21 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P22 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P23 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P24 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P25 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P26 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P27 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P28 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P29 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    lics.P30 = DecryptSingleChar(ReadFixedString(reader, 4), 46);
                    // The 1400-byte block holds at most 466 characters, since 466 groups take 1398
                    // digits and the last two bytes cannot form a full group.
                    lics.P31 = DecryptString(ReadFixedString(reader, 1400), 22);
                    // P32 is true only when the decoded digit is 1; any other digit, or a block
                    // that fails to decode and so yields 0, gives false.
                    lics.P32 = DecryptSingleChar(ReadFixedString(reader, 4), 46) == 1;
                }
            }
            catch (Exception ex)
            {
                
            }

            // Because the catch is empty, a caller cannot tell a missing, damaged or partly read
            // file from a valid one, since every case returns a Lics.
            return lics;
        }

        /// <summary>
        /// Writes to the settings file
        /// </summary>
        public static bool Write(Lics lics)
        {
            try
            {
                // FileMode.Create truncates an existing file before writing, so an exception
                // partway through leaves only the blocks already written, which Read then treats
                // as short or empty fields.
                using (FileStream fs = new FileStream(SettingsPath, FileMode.Create, FileAccess.Write))
                using (BinaryWriter writer = new BinaryWriter(fs, Encoding.Default))
                {
                    // Write fields in exact order, encrypting as needed (must fit in field size)
                    WriteFixedString(writer, EncryptString(lics.P1, 22), 400);
                    // A 400-byte block fits 133 characters; a longer value is cut at 400 bytes,
                    // leaving 133 whole groups and one stray digit that DecryptString ignores.
                    WriteFixedString(writer, EncryptString(lics.P2, 22), 400);
                    WriteFixedString(writer, EncryptString(lics.P3, 22), 400);
                    WriteFixedString(writer, EncryptString(lics.P4, 22), 400);
                    // EncryptSingleDigit stores any value outside 0 to 9 as 0, so a P5 of 12, for
                    // example, reads back as 0.
                    WriteFixedString(writer, EncryptSingleDigit(lics.P5, 66), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P6, 26), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P7, 88), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P8, 20), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P9, 25), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P10, 36), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P11, 71), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P12, 33), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P13, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P14, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P15, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P16, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P17, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P18, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P19, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P20, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P21, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P22, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P23, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P24, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P25, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P26, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P27, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P28, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P29, 46), 4);
                    WriteFixedString(writer, EncryptSingleDigit(lics.P30, 46), 4);
                    WriteFixedString(writer, EncryptString(lics.P31, 22), 1400);
                    // The bool is stored as the digit 1 or 0, matching the == 1 test in Read.
                    WriteFixedString(writer, EncryptSingleDigit(lics.P32 ? 1 : 0, 46), 4);
                    
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing Bin folder or denied access, is reported only
                // as false.
                return false;
            }
        }

        #region Encryption/Decryption Helpers

        /// <summary>
        /// Decrypts string using character offset method (3 digits per character)
        /// </summary>
        private static string DecryptString(string encrypted, int offset)
        {
            // Null or empty input yields an empty string, which is what a block of nothing but
            // zero bytes becomes after ReadFixedString strips it.
            if (string.IsNullOrEmpty(encrypted))
                return "";

            StringBuilder result = new StringBuilder();
            
            // Each character is encrypted as 3 digits
            for (int i = 0; i < encrypted.Length; i += 3)
            {
                // A trailing group shorter than three digits is skipped, so a cut-off value loses
                // its last partial character instead of producing a wrong one.
                if (i + 3 <= encrypted.Length)
                {
                    if (int.TryParse(encrypted.Substring(i, 3), out int digits))
                    {
                        // Subtracting the offset restores the character code: with offset 22, the
                        // group 087 gives 87 - 22 = 65, the letter A. A result of 0 or less, or
                        // 256 or more, is dropped with no placeholder.
                        int charCode = digits - offset;
                        if (charCode > 0 && charCode < 256)
                        {
                            result.Append((char)charCode);
                        }
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Decrypts single character (3-digit number)
        /// </summary>
        private static int DecryptSingleChar(string encrypted, int offset)
        {
            // A block shorter than three characters, including an empty one, returns 0, the same
            // value as a stored digit 0.
            if (string.IsNullOrEmpty(encrypted) || encrypted.Length < 3)
                return 0;

            try
            {
                if (int.TryParse(encrypted.Substring(0, 3), out int digits))
                {
                    int charCode = digits - offset;
                    if (charCode > 0 && charCode < 256)
                    {
                        char c = (char)charCode;
                        // The decoded character must itself be a digit. With offset 66, the group
                        // 114 gives 48, the character 0, and 123 gives 57, the character 9; any
                        // other character makes TryParse fail and the method return 0.
                        if (int.TryParse(c.ToString(), out int result))
                            return result;
                    }
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Encrypts string using character offset method (3 digits per character)
        /// </summary>
        private static string EncryptString(string text, int offset)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            StringBuilder result = new StringBuilder();
            
            foreach (char c in text)
            {
                // The character code plus the offset is written as a decimal number left-padded to
                // three digits; PadLeft only adds zeros and never shortens a longer number.
                int encrypted = c + offset;
                // Ensure 3 digits by padding with zeros
                result.Append(encrypted.ToString().PadLeft(3, '0'));
            }

            return result.ToString();
        }

        /// <summary>
        /// Encrypts single digit (0-9) as 3-digit number
        /// </summary>
        private static string EncryptSingleDigit(int value, int offset)
        {
            if (value < 0 || value > 9)
                value = 0;

            // value.ToString()[0] is the digit's character, so value 7 with offset 46 gives 55 +
            // 46 = 101, written as 101, and DecryptSingleChar turns 101 back into 55, the
            // character 7.
            char digitChar = value.ToString()[0];
            int encrypted = digitChar + offset;
            return encrypted.ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// Reads a fixed-length byte string and converts to string
        /// </summary>
        private static string ReadFixedString(BinaryReader reader, int length)
        {
            // ReadBytes returns fewer bytes than asked for when the file ends early, instead of
            // throwing, so a short file yields short or empty strings here.
            byte[] bytes = reader.ReadBytes(length);
            // Encoding.Default varies with runtime and machine, but Write only puts ASCII digits
            // and zero bytes into the file, and those decode the same either way.
            string result = Encoding.Default.GetString(bytes);
            // Trim null terminators and padding
            int nullIndex = result.IndexOf('\0');
            if (nullIndex >= 0)
                result = result.Substring(0, nullIndex);
            return result.TrimEnd();
        }

        /// <summary>
        /// Writes a string as fixed-length byte array (pads with zeros)
        /// </summary>
        private static void WriteFixedString(BinaryWriter writer, string value, int length)
        {
            value = value ?? "";
            byte[] bytes = Encoding.Default.GetBytes(value);

            // Every call writes exactly length bytes, zero-padded or truncated, which keeps fixed
            // the block positions that Read relies on.
            if (bytes.Length < length)
            {
                // Pad with zeros
                byte[] padded = new byte[length];
                Array.Copy(bytes, padded, bytes.Length);
                writer.Write(padded);
            }
            else if (bytes.Length > length)
            {
                // Truncate
                byte[] truncated = new byte[length];
                Array.Copy(bytes, truncated, length);
                writer.Write(truncated);
            }
            else
            {
                writer.Write(bytes);
            }
        }

        #endregion

        /// <summary>
        /// Checks if settings file exists
        /// </summary>
        public static bool Exists()
        {
            return File.Exists(SettingsPath);
        }

        /// <summary>
        /// Deletes the settings file
        /// </summary>
        public static bool Delete()
        {
            try
            {
                // Delete returns true both when it removed the file and when there was none; false
                // means File.Delete threw.
                if (File.Exists(SettingsPath))
                    File.Delete(SettingsPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a default settings instance with specified database credentials
        /// </summary>
        public static Lics CreateDefault(string server, string dbUser, string dbPass, string dbName)
        {
            // Null arguments fall back to the same values App uses as defaults for ServerName,
            // DatabaseUser, DatabasePass and DatabaseName. P25 is set to 1, and every other field
            // keeps the value Lics gives it on construction.
            return new Lics
            {
                P1 = server ?? ".",
                P2 = dbUser ?? "sa",
                P3 = dbPass ?? "",
                P4 = dbName ?? "Work_Hub",
                P25 = 1
            };
        }
    }
}
