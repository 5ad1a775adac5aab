// Stand-in for nopCommerce (written from the plug-in's calls): encryption service (AES).
using System.Security.Cryptography;
using System.Text;

namespace Nop.Services.Security;

/// <summary>
/// AES-CBC with the host's fixed key; the text is base64 of a random IV followed by the cipher bytes.
/// </summary>
public partial class EncryptionService : IEncryptionService
{
    #region Utilities

    private static Aes CreateAes()
    {
        var aes = Aes.Create();
        aes.Key = SHA256.HashData("stand-in host encryption key"u8);

        return aes;
    }

    #endregion

    #region Methods

    public virtual string EncryptText(string plainText)
    {
        if (string.IsNullOrEmpty(plainText))
            return plainText;

        using var aes = CreateAes();
        var iv = RandomNumberGenerator.GetBytes(16);

        return Convert.ToBase64String([.. iv, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv)]);
    }

    public virtual string DecryptText(string cipherText)
    {
        if (string.IsNullOrEmpty(cipherText))
            return cipherText;

        using var aes = CreateAes();
        var bytes = Convert.FromBase64String(cipherText);

        return Encoding.UTF8.GetString(aes.DecryptCbc(bytes[16..], bytes[..16]));
    }

    #endregion
}
