using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TorvoTor.Licensing.Core.Encryption
{
  public static class AesHelper
  {
    public static string Encrypt(string plainText, string key, string iv)
    {
      if (string.IsNullOrEmpty(plainText))
      {
        throw new ArgumentNullException(nameof(plainText));
      }
      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentNullException(nameof(key));
      }
      if (iv == null || iv.Length <= 0)
      {
        throw new ArgumentNullException(nameof(iv));
      }

      string result;
      var sha256KeyBytes = CreateSaltBytesWithHash256(key);
      var sha1KeyBytes = CreateSaltBytesWithHash1(iv);

      using (var aesAlg = new AesCryptoServiceProvider())
      {
        aesAlg.Key = sha256KeyBytes;
        aesAlg.IV = sha1KeyBytes;

        var plainBytes = Encoding.UTF8.GetBytes(plainText);

        var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

        var encryptToHex = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length)
            .Aggregate(string.Empty, (current, b) => current + b.ToString("X2").ToLower());

        result = encryptToHex;
      }

      return result;
    }

    private static byte[] CreateSaltBytesWithHash256(string str)
    {
      byte[] hash;
      using (var sha256 = new SHA256CryptoServiceProvider())
      {
        var plainBytes = Encoding.UTF8.GetBytes(str);
        hash = sha256.ComputeHash(plainBytes);
      }

      return hash;
    }

    private static byte[] CreateSaltBytesWithHash1(string str)
    {
      byte[] hash;
      using (var sha1 = new SHA1CryptoServiceProvider())
      {
        var plainBytes = Encoding.UTF8.GetBytes(str);
        hash = sha1.ComputeHash(plainBytes);
      }

      return hash.Take(128 / 8).ToArray();
    }

    // The code derives from the sample on http://msdn.microsoft.com/en-us/library/system.security.cryptography.aes(v=vs.110).aspx.
    public static string Decrypt(string cipherText, string key, string iv)
    {
      if (cipherText == null || cipherText.Length <= 0)
      {
        throw new ArgumentNullException(nameof(cipherText));
      }

      if (key == null || key.Length <= 0)
      {
        throw new ArgumentNullException(nameof(key));
      }

      if (iv == null || iv.Length <= 0)
      {
        throw new ArgumentNullException(nameof(iv));
      }

      string result;
      var sha256KeyBytes = CreateSaltBytesWithHash256(key);
      var sha1KeyBytes = CreateSaltBytesWithHash1(iv);

      using (var aesAlg = new AesCryptoServiceProvider())
      {
        aesAlg.Key = sha256KeyBytes;
        aesAlg.IV = sha1KeyBytes;

        var len = cipherText.Length;
        var cipherTextBytes = new byte[len / 2];

        for (var i = 0; i < len; i += 2)
        {
          cipherTextBytes[i / 2] = Convert.ToByte(
            cipherText.Substring(i, 2),
            16);
        }

        var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

        result = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherTextBytes, 0, cipherTextBytes.Length));
      }

      return result;
    }
  }
}
