/*
 * Stores and reloads trial expiry dates through registry accessors passed in by the caller,
 * writing plain copies next to one TripleDES-encrypted value. Write encrypts either the bare Word
 * expiry string or, when a PowerPoint expiry exists, the whole DTO as JSON. Read decrypts that
 * value and handles both shapes by trying JSON first and falling back to date parsing. The helper
 * keeps no state of its own.
 */
namespace TorvoTor.Licensing.Core.Helpers
{
    using TorvoTor.Licensing.Core.DataTypes;
    using System;
    using TorvoTor.Licensing.Core.Encryption;
    using TorvoTor.Licensing.DataTypes;
    using Logging;
    using Newtonsoft.Json;
    using static LanguageExt.Prelude;

    public static class TrialExpiryRepositoryHelper
    {
        /// <summary>
        /// Passed as the key argument to every TripleDesHelper call here, so Write and Read must
        /// share it for a stored value to decrypt.
        /// </summary>
        private static readonly string SecurityKeyName = "<TRIAL_EXPIRY_ENCRYPTION_KEY>";

        public static bool Write(
            ILoggerService logger,
            Action<string, object> setRegistryValue,
            Func<bool> noExistingKey,
            TrialExpiryData trialExpiryData)
        {
            try
            {
                // When noExistingKey() returns true nothing is written, and the false result tells
                // the caller that no write happened.
                if (noExistingKey())
                {
                    return false;
                }

                TrialExpiryDataDto dto = TrialExpiryDataDto.FromDomain(trialExpiryData);

                setRegistryValue.Invoke("trialEnd", dto.WordTrialExpiry);

                string encryptedValue = string.Empty;

                // Without a PowerPoint expiry the encrypted payload is the bare Word expiry
                // string. Read later fails to parse that as JSON and decodes it through
                // DateTimeHelper instead.
                if (string.IsNullOrEmpty(dto.PowerPointTrialExpiry))
                {
                    encryptedValue = TripleDesHelper.Encrypt(dto.WordTrialExpiry, SecurityKeyName);
                }
                else
                {
                    setRegistryValue.Invoke("TrialEndPowerPoint", dto.PowerPointTrialExpiry);

                    encryptedValue = TripleDesHelper.Encrypt(
                       JsonConvert.SerializeObject(dto),
                       SecurityKeyName);
                }

                setRegistryValue.Invoke(WordTrialExpiry.RegistryKeyName, encryptedValue);

                return true;
            }
            catch (Exception e)
            {
                // Every exception, including ones thrown by the callbacks, is logged at debug
                // level and reported as false rather than rethrown.
                logger.LogDebug(e);
                return false;
            }
        }

        public static TrialExpiryData Read(
            ILoggerService logger,
            Func<string, object> getRegistryValue,
            Func<bool> doesKeyNotExist)
        {
            if (doesKeyNotExist())
            {
                return TrialExpiryData.Empty;
            }

            string trialExpiryCombinedDate = Convert.ToString(getRegistryValue(WordTrialExpiry.RegistryKeyName));

            logger.LogInfo($"Current encrypted trial expiry from registry is {trialExpiryCombinedDate}.");

            if (string.IsNullOrEmpty(trialExpiryCombinedDate))
            {
                return TrialExpiryData.Empty;
            }

            string securityKey = SecurityKeyName;

            // Decryption runs outside the Try below, so anything it throws goes to the caller
            // instead of to the date fallback.
            string trialExpiryDecrypted = TripleDesHelper.Decrypt(trialExpiryCombinedDate, securityKey);

            // This match code intercepts JSON conversion exceptions and handles them by trying to decode a date-time string instead.

            return Try(() => JsonConvert.DeserializeObject<TrialExpiryDataDto>(trialExpiryDecrypted))
                .Match(
                    dto =>
                    {
                        TrialExpiryData trialExpiryData = dto.ToDomain();
                        logger.LogInfo($"Current decrypted WordTrialExpiry from registry is {trialExpiryData.WordTrialExpiry}.");
                        trialExpiryData.PowerPointTrialExpiry.IfSome(d => logger.LogInfo($"Current decrypted PowerTrialExpiry from registry is {d}."));
                        return trialExpiryData;
                    },

                    exception =>
                    {
                        logger.LogInfo($"Could not get Trial expiry from registry - '{trialExpiryDecrypted}' is not a JSON object. Attempting to decode this date as a single date_time...");

                        // The literal text "DateTime" is removed before decoding, and the decoded
                        // value is applied to TrialExpiryData.Empty through With; text that still
                        // will not parse decodes to DateTime.MinValue.
                        trialExpiryDecrypted = trialExpiryDecrypted.Replace("DateTime", string.Empty);
                        return TrialExpiryData.Empty.With(DateTimeHelper.DecodeDateTime(trialExpiryDecrypted));
                    });
        }
    }
}
