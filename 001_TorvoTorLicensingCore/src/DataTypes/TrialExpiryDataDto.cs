using TorvoTor.Licensing.Core.Helpers;
using TorvoTor.Licensing.DataTypes;
using TorvoTor.Licensing.DataTypes.Helpers;
using LanguageExt;
using static LanguageExt.Prelude;

namespace TorvoTor.Licensing.Core.DataTypes
{
  public class TrialExpiryDataDto
  {
    public TrialExpiryDataDto(string wordExpiry, string powerPointExpiry)
    {
      WordTrialExpiry = wordExpiry;
      PowerPointTrialExpiry = powerPointExpiry;
    }

    public string WordTrialExpiry { get; set; }

    public string PowerPointTrialExpiry { get; set; }

    public TrialExpiryData ToDomain()
    {
      var word = DateTimeHelper.DecodeDateTime(WordTrialExpiry);

      // Convert empty string to 'None'.
      var powerPoint = string.IsNullOrWhiteSpace(PowerPointTrialExpiry)
        ? None
        : Some(DateTimeHelper.DecodeDateTime(PowerPointTrialExpiry));

      return TrialExpiryData.New(word, powerPoint);
    }

    public static TrialExpiryDataDto FromDomain(TrialExpiryData trialExpiryData)
    {
      return FromDomain(trialExpiryData.WordTrialExpiry, trialExpiryData.PowerPointTrialExpiry);
    }

    public static TrialExpiryDataDto FromDomain(System.DateTime wordTrialExpiry, Option<System.DateTime> powerPointTrialExpiry)
    {
      return new TrialExpiryDataDto(
          wordTrialExpiry.AsCulturedString(CultureCode.Default),
          powerPointTrialExpiry.Match(x => x.AsCulturedString(CultureCode.Default), () => string.Empty));
    }
  }
}
