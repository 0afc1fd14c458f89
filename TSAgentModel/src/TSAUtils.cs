/*
 * Collects stateless static helpers: JSON and XML serialization, boot time from the tick counter,
 * TripleDES string encryption, running a process and capturing its output, MD5 hex digests, and
 * reading or setting the Windows dynamic port range. The port helpers build a netsh command line,
 * run it through cmd via RunCommand, and parse or check the printed text. Encrypt and Decrypt
 * derive the key the same way, so text encrypted with one useHashing setting must be decrypted
 * with the same setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using TSAgentModel.win32;

namespace TSAgentModel
{
    public class TSAUtils
    {
        /// <summary>
        /// Reads the string as UTF-8 bytes and builds a T with DataContractJsonSerializer;
        /// malformed JSON throws from ReadObject.
        /// </summary>
        public static T DeserializeJSon<T>(string jsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (T)ser.ReadObject(stream);
        }

        /// <summary>
        /// Writes t into a memory buffer and decodes those bytes as UTF-8, the inverse of
        /// DeserializeJSon for the same T.
        /// </summary>
        public static string SerializeJSon<T>(T t)
        {
            MemoryStream ms = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            ser.WriteObject(ms, t);
            string jsonString = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return jsonString;
        }

        /// <summary>
        /// A null object returns false without touching the file. Otherwise it serializes with the
        /// runtime type rather than T, so a derived instance keeps its own fields, and then saves
        /// through XmlDocument, replacing any existing file. I/O and serializer errors are rethrown
        /// rather than returned as false.
        /// </summary>
        public static bool SerializeXML<T>(T serializableObject, string fileName)
        {
            if (serializableObject == null) { return false; }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    serializer.Serialize(memoryStream, serializableObject);
                    // Rewinds so Load reads what Serialize just wrote; otherwise Load would start
                    // at the end and find no document.
                    memoryStream.Position = 0;
                    xmlDocument.Load(memoryStream);
                    xmlDocument.Save(fileName);
                    memoryStream.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A null or empty path returns default(T). Otherwise it loads the whole file, then
        /// deserializes its OuterXml into T; load failures or XML that does not match T propagate
        /// to the caller.
        /// </summary>
        public static T DeSerializeXML<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) { return default(T); }

            T objectOut = default(T);

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(fileName);

                using (StringReader read = new StringReader(xmlDocument.OuterXml))
                {
                    Type outType = typeof(T);

                    XmlSerializer serializer = new XmlSerializer(outType);
                    // A null XmlResolver keeps the reader from fetching external resources named
                    // in the text.
                    using (XmlReader reader = new XmlTextReader(read) { XmlResolver = null })
                    {
                        objectOut = (T)serializer.Deserialize(reader);
                        reader.Close();
                    }
                    read.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return objectOut;
        }

        /// <summary>
        /// Subtracts the milliseconds since system start from the current local time. For example,
        /// at 12:00:00 with a tick count of 3,600,000, the result is 11:00:00.
        /// </summary>
        public static DateTime getSystemBootTime()
        {
            return DateTime.Now.AddMilliseconds(-(double)TSADriverWin32.GetTickCount64());
        }

        /// <summary>
        /// Encrypts the UTF-8 text with TripleDES (ECB, PKCS7) and returns Base64. Padding rounds
        /// up to 8-byte blocks, so 5 input bytes give 8 cipher bytes, which is 12 Base64
        /// characters. With useHashing the key is the 16-byte MD5 of the key string; otherwise its
        /// UTF-8 bytes must have a length TripleDES accepts.
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;

            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            string key = @"<encryption-key>";

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray =
              cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Reverses Encrypt. Invalid Base64 throws FormatException, and a mismatched useHashing
        /// usually fails with a CryptographicException when the padding is removed.
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);

            string key = @"<encryption-key>";

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// Starts fileName without a shell and returns its standard output, or "" if anything
        /// throws. A non-system name is resolved under TSAConstants.APP_BASE_DIR, and a non-empty
        /// argument gets the /C prefix that makes cmd run the command and exit.
        /// </summary>
        public static string RunCommand(bool systemFile, string fileName, string argument)
        {
            try
            {
                if (!systemFile)
                {
                    fileName = TSAConstants.APP_BASE_DIR + Path.DirectorySeparatorChar + fileName;
                }

                if (argument != "")
                {
                    argument = "/C " + argument;
                }

                using (Process objProc = new Process())
                {
                    ProcessStartInfo objProcessStartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        FileName = fileName,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Arguments = argument
                    };
                    objProc.StartInfo = objProcessStartInfo;

                    objProc.Start();

                    // Output is read to the end before WaitForExit, so a full output pipe cannot
                    // stall the child. Standard error is not captured.
                    string sOutput = objProc.StandardOutput.ReadToEnd();
                    objProc.WaitForExit();

                    return sOutput;
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns 32 lowercase hex characters, two per digest byte; for example, byte 0x0A becomes
        /// "0a".
        /// </summary>
        public static string GetMD5Hash(string input)
        {
            // Create a new instance of the MD5 object.
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Accepts null, the empty string, or ASCII letters only, so spaces, quotes and shell
        /// operators are rejected before any netsh command line is formatted.
        /// </summary>
        private static bool IsSafeProtocol(string protocol)
        {
            return protocol == null || Regex.IsMatch(protocol, @"^[A-Za-z]*$");
        }

        /// <summary>
        /// Reads the first number on output line four when command equals TSAConstants.CMD_START,
        /// and on line five otherwise. This depends on netsh's layout: a short output throws
        /// IndexOutOfRangeException, and a line with no digits makes int.Parse throw
        /// FormatException.
        /// </summary>
        public static int getEphemeralPorts(string command, string protocol)
        {
            if (!IsSafeProtocol(protocol))
            {
                throw new ArgumentException("Invalid protocol.", "protocol");
            }

            string PORT_EXPRESSION = string.Format("netsh int ipv4 show dynamicport {0}", protocol);

            // If RunCommand fails it returns "", which splits into one empty line, so the indexing
            // below throws.
            string[] lines = Regex.Split(TSAUtils.RunCommand(true, "cmd", PORT_EXPRESSION), "\r\n");
            if (command.Equals(TSAConstants.CMD_START))
            {
                return int.Parse(Regex.Match(lines[3], @"\d+").Value);
            }
            else
            {
                return int.Parse(Regex.Match(lines[4], @"\d+").Value);
            }

        }

        /// <summary>
        /// Applies the same start and count to IPv4 and IPv6 and returns true only if both outputs
        /// contain "Ok". The IPv6 call still runs after an IPv4 failure, so the two families can
        /// end with different ranges. An unsafe protocol returns false before anything runs.
        /// </summary>
        public static bool setEphemeralPorts(int ephemeralStart, int ephemeralRange, string protocol)
        {
            try
            {
                if (!IsSafeProtocol(protocol))
                {
                    return false;
                }

                string PORT_EXPRESSION_v4 = string.Format("netsh int ipv4 set dynamicport {0} start={1} num={2}", protocol, ephemeralStart, ephemeralRange);
                string PORT_EXPRESSION_v6 = string.Format("netsh int ipv6 set dynamicport {0} start={1} num={2}", protocol, ephemeralStart, ephemeralRange);
                string result_v4 = TSAUtils.RunCommand(true, "cmd", PORT_EXPRESSION_v4);
                string result_v6 = TSAUtils.RunCommand(true, "cmd", PORT_EXPRESSION_v6);
                if (result_v4.Contains("Ok") && result_v6.Contains("Ok"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites filePath with content plus a newline and returns "" on success or the
        /// exception text instead of throwing.
        /// </summary>
        public static string writeToFile(string filePath, string content)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    writer.WriteLine(content);
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }
    }
}
