// Stand-in for nopCommerce (written from the plug-in's calls): encryption service (AES).
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace Nop.Services.Security;

/// <summary>
/// AES-CBC with a key derived from the host setting "Host:EncryptionKey" (or a built-in default);
/// the text is base64 of a random IV followed by the cipher bytes.
/// </summary>
public partial class EncryptionService : IEncryptionService
{
    #region Fields

    private const string DEFAULT_KEY = "stand-in host encryption key";

    private readonly IConfiguration _configuration;

    #endregion

    #region Ctor

    public EncryptionService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    #endregion

    #region Utilities

    private Aes CreateAes()
    {
        var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(_configuration["Host:EncryptionKey"] is { Length: > 0 } key ? key : DEFAULT_KEY));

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
