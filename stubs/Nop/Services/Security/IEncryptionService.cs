// Stand-in for nopCommerce (written from the plug-in's calls): encryption service contract.
namespace Nop.Services.Security;

/// <summary>
/// Reversible encryption of stored secrets (e.g. card data).
/// </summary>
public partial interface IEncryptionService
{
    string EncryptText(string plainText);

    string DecryptText(string cipherText);
}
