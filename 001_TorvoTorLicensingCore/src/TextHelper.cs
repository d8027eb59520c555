using TorvoTor.Licensing.Core;

internal static class TextHelper
{
  internal static string InsertSeparator(string msg, int chunkSize, char chunkSeperator)
  {
    var output = string.Empty;
    for (var i = 0; i < msg.Length; i++)
    {
      if (i > 0 && (i + 1) % chunkSize == 1)
      {
        output = $"{output}{chunkSeperator}";
      }

      output = $"{output}{msg[i]}";
    }

    return output;
  }

  internal static string NormalizeText(string input, bool lower = false)
  {
    var result = input.Replace(Constants.General.WhiteSpaceCharacter, string.Empty);

    if (lower)
    {
      result = result.ToLower();
    }

    return result.Trim();
  }
}
