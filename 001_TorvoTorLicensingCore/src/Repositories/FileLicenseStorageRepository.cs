/*
 * Stores a license as a small ini-style text file named IE_License.ini. The email and name go on
 * quoted lines, and the key is split across three quoted lines that each end in D. Writing removes
 * the key's dashes and writes the Part2 and Part1 lines before Part3, and reading stitches the
 * pieces back together in Part1, Part2, Part3 order. Trial storage and deletion are not supported
 * and throw NotSupportedException.
 */
using System;
using System.IO;
using TorvoTor.Licensing.DataTypes;
using TorvoTor.Logging;
using LanguageExt;

namespace TorvoTor.Licensing.Core.Repositories
{
    public class FileLicenseStorageRepository : ILicenseStorageRepository
    {
        private readonly string _IniPath;
        private readonly ILoggerService _LoggerService;

        /// <summary>
        /// iniPath defaults to empty, which makes reads look for the file relative to the working
        /// directory.
        /// </summary>
        public FileLicenseStorageRepository(ILoggerService logger, string iniPath = "")
        {
            _LoggerService = logger ?? throw new ArgumentNullException(nameof(logger));
            _IniPath = iniPath;
        }

        public void DeleteLicense()
        {
            throw new NotSupportedException();
        }

        public void DeleteTrial()
        {
            throw new NotSupportedException();
        }

        public LicenseData ReadLicense()
        {
            // A missing file or a read error returns this LicenseData with empty fields instead of
            // null, and callers treat that as no license.
            var license = new LicenseData();

            try
            {
                var key = string.Empty;
                var readCount = 0;
                var pathStr = Path.Combine(_IniPath, "IE_License.ini");

                if (!File.Exists(pathStr))
                {
                    return license;
                }

                using (var sr = new StreamReader(pathStr))
                {
                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {
                        // The value is everything after the first quote up to the end of the line,
                        // and no closing quote is expected.
                        if (line.IndexOf("E\"", StringComparison.Ordinal) == 0)
                        {
                            var emailStart = line.IndexOf("\"", StringComparison.Ordinal);
                            license.Email = line.Substring(emailStart + 1, line.Length - emailStart - 1);
                            continue;
                        }

                        if (line.IndexOf("N\"", StringComparison.Ordinal) == 0)
                        {
                            var nameStart = line.IndexOf("\"", StringComparison.Ordinal);
                            license.Name = line.Substring(nameStart + 1, line.Length - nameStart - 1);
                            continue;
                        }

                        // Key lines are recognised by having both a quote and a D; headers such as
                        // [License] have neither and are skipped.
                        var keyStart = line.LastIndexOf("\"", StringComparison.Ordinal);
                        var keyEnd = line.LastIndexOf("D", StringComparison.Ordinal);
                        if (keyStart > -1 && keyEnd > -1)
                        {
                            if (keyEnd != keyStart + 1)
                            {
                                // The length reduces to keyEnd - keyStart - 1, the text between
                                // the last quote and the last D. Example: Part2="XY12D gives
                                // keyStart 6 and keyEnd 11, so the piece is XY12.
                                var keyVal = line.Substring(keyStart + 1, (line.Length - keyStart - 1) - (line.Length - keyEnd));

                                // The first two pieces are prepended, so Part2 followed by Part1
                                // becomes Part1+Part2. The third piece is appended, stored in Key,
                                // and ends the loop. With fewer than three pieces, Key stays
                                // unset.
                                if (readCount < 2)
                                {
                                    key = keyVal + key;
                                }
                                else
                                {
                                    key += keyVal;
                                    license.Key = string.Copy(key);
                                    break;
                                }

                                readCount++;
                            }
                            continue;
                        }
                    }

                    sr.Close();
                }
            }
            catch (Exception e)
            {
                _LoggerService.LogDebug(e);
            }

            return license;
        }

        public Option<TrialExpiryData> ReadTrial()
        {
            throw new NotSupportedException();
        }

        public bool UpdateTrial(ApplicationTrialExpiry applicationTrialExpiry)
        {
            throw new NotSupportedException();
        }

        public bool WriteLicense(LicenseData license)
        {
            // Key must split on '-' into at least seven parts; fewer parts cause an index
            // exception, which is not caught here.
            var keys = license.Key.Split('-');

            var txt = "[License]" + Environment.NewLine;
            txt = txt + "E\"" + license.Email + Environment.NewLine;
            txt = txt + "N\"" + license.Name + Environment.NewLine;
            txt += "[Timestamp]" + Environment.NewLine;
            txt = txt + "Part2=\"" + keys[2] + keys[3] + "D" + Environment.NewLine;
            txt = txt + "Part1=\"" + keys[0] + keys[1] + "D" + Environment.NewLine;
            txt += "[Timestamp]" + Environment.NewLine;
            txt = txt + "Part3=\"" + keys[4] + keys[5] + keys[6] + "D" + Environment.NewLine;
            txt += "[Done]" + Environment.NewLine;
            txt += "[Timestamp]" + Environment.NewLine;
            txt += "[End]" + Environment.NewLine;

            // The directory is _IniPath and Name joined with no separator inserted, and the file
            // goes inside that directory.
            var path = _IniPath + license.Name;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path += "\\IE_License.ini";

            // StreamWriter overwrites an existing file, and WriteLine adds one more newline after
            // the text's own final one.
            using (var sr = new StreamWriter(path))
            {
                sr.WriteLine(txt);
                sr.Close();
            }

            _LoggerService.LogDebug("License successfully written to the file: " + path);

            // True is the only value returned; failures surface as exceptions instead.
            return true;
        }

        public bool WriteTrial(ApplicationTrialExpiry applicationTrialExpiry)
        {
            throw new NotSupportedException();
        }
    }
}
