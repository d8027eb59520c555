using System;
using LanguageExt;
using static LanguageExt.Prelude;

namespace TorvoTor.Licensing.DataTypes
{
    /// <summary>
    /// The Word trial's expiry and, when there is one, the PowerPoint trial's. Values compare by
    /// their dates.
    /// </summary>
    public class TrialExpiryData : Record<TrialExpiryData>
    {
        public static readonly TrialExpiryData Empty = New(DateTime.MinValue, None);

        private TrialExpiryData(DateTime wordTrialExpiry, Option<DateTime> powerPointTrialExpiry)
        {
            WordTrialExpiry = wordTrialExpiry;
            PowerPointTrialExpiry = powerPointTrialExpiry;
        }

        public DateTime WordTrialExpiry { get; }

        public Option<DateTime> PowerPointTrialExpiry { get; }

        public static TrialExpiryData New(DateTime wordTrialExpiry, Option<DateTime> powerPointTrialExpiry)
        {
            return new TrialExpiryData(wordTrialExpiry, powerPointTrialExpiry);
        }

        public TrialExpiryData With(DateTime? wordTrialExpiry = null, DateTime? powerPointTrialExpiry = null)
        {
            return New(
                wordTrialExpiry ?? WordTrialExpiry,
                powerPointTrialExpiry.HasValue ? Some(powerPointTrialExpiry.Value) : PowerPointTrialExpiry);
        }

        public bool IsWordTrialMissing()
        {
            return WordTrialExpiry == DateTime.MinValue;
        }
    }

    public static class WordTrialExpiry
    {
        /// <summary>
        /// The registry value that holds the encrypted trial.
        /// </summary>
        public const string RegistryKeyName = "TrialEnd_d49d246b-a0aa-43e6-8a4e-ad97c2107b91";
    }

    /// <summary>
    /// Which trial a write or update concerns: WordOnly, PowerPointOnly or WordAndPowerPoint.
    /// </summary>
    public abstract class ApplicationTrialExpiry
    {
        protected ApplicationTrialExpiry(DateTime wordTrialExpiryDate, DateTime powerPointTrialExpiryDate)
        {
            WordTrialExpiryDate = wordTrialExpiryDate;
            PowerPointTrialExpiryDate = powerPointTrialExpiryDate;
        }

        public DateTime WordTrialExpiryDate { get; }

        public DateTime PowerPointTrialExpiryDate { get; }
    }

    public sealed class WordOnly : ApplicationTrialExpiry
    {
        public WordOnly(DateTime wordTrialExpiryDate)
            : base(wordTrialExpiryDate, DateTime.MinValue)
        {
        }
    }

    public sealed class PowerPointOnly : ApplicationTrialExpiry
    {
        public PowerPointOnly(DateTime powerPointTrialExpiryDate)
            : base(DateTime.MinValue, powerPointTrialExpiryDate)
        {
        }
    }

    public sealed class WordAndPowerPoint : ApplicationTrialExpiry
    {
        public WordAndPowerPoint(DateTime wordTrialExpiryDate, DateTime powerPointTrialExpiryDate)
            : base(wordTrialExpiryDate, powerPointTrialExpiryDate)
        {
        }
    }

    public static class ApplicationTrialExpiryCon
    {
        public static ApplicationTrialExpiry WordOnly(DateTime wordTrialExpiryDate)
        {
            return new WordOnly(wordTrialExpiryDate);
        }

        public static ApplicationTrialExpiry PowerPointOnly(DateTime powerPointTrialExpiryDate)
        {
            return new PowerPointOnly(powerPointTrialExpiryDate);
        }
    }
}
