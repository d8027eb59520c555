using System;
using System.Security.Cryptography;
using System.Text;

namespace TorvoTor.Licensing.Core.Encryption
{
  public static class TripleDesHelper
  {
    public static string Encrypt(string strToEncrypt, string strKey)
    {
      try
      {
        var objDes = new TripleDESCryptoServiceProvider();
        var objMd5 = new MD5CryptoServiceProvider();

        var key = strKey;

        var valueOne = objMd5.ComputeHash(Encoding.ASCII.GetBytes(key));

        objDes.Key = valueOne;
        objDes.Mode = CipherMode.ECB;
        var byteBuff = Encoding.ASCII.GetBytes(strToEncrypt);

        return Convert.ToBase64String(objDes.CreateEncryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));
      }
      catch (Exception ex)
      {
        try
        {
          return Convert.ToBase64String(Encoding.UTF8.GetBytes(strToEncrypt));
        }
        catch (Exception)
        {
          return "Error in encrypting: " + ex.Message;
        }
      }
    }

    public static string Decrypt(string strEncrypted, string strKey)
    {
      TripleDESCryptoServiceProvider objDes;
      try
      {
        objDes = new TripleDESCryptoServiceProvider();
        var objMd5 = new MD5CryptoServiceProvider();

        var key = strKey;

        var valueOne = objMd5.ComputeHash(Encoding.ASCII.GetBytes(key));

        objDes.Key = valueOne;

        objDes.Mode = CipherMode.ECB;
      }
      catch (Exception ex)
      {
        // Encrypt stores plain base64 when the key cannot be used, so read it back the same way.
        try
        {
          var toEncodeAsBytes = Convert.FromBase64String(strEncrypted);
          return Encoding.UTF8.GetString(toEncodeAsBytes);
        }
        catch (Exception)
        {
          return "Error in decrypting: " + ex.Message;
        }
      }

      try
      {
        var byTemp = Convert.FromBase64String(strEncrypted);

        var ddddEeee = Encoding.ASCII.GetString(objDes.CreateDecryptor().TransformFinalBlock(byTemp, 0, byTemp.Length));

        objDes = null;

        return ddddEeee;
      }
      catch (Exception ex)
      {
        return "Error in decrypting: " + ex.Message;
      }
    }
  }
}
