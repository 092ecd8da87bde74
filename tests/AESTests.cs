/*
 * Checks that encrypting a mixed English and Korean text gives a fixed ciphertext, that decrypting
 * it gives the text back, and that a key of the wrong length throws.
 */
using System.Security.Cryptography;
using AESLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AESTests
{
    const string Key = "0123456789abcdef0123456789abcdef";
    const string Cipher = "mTdVrHTiKaZr1J2M8Jq3sZsnZPDRxVg87gk2PVodpJQ="; // openssl enc -aes-256-cbc, zero IV

    [Fact]
    public void EncryptsAndDecryptsWithZeroIv()
    {
        Assert.Equal(Cipher, new AESLibrayClass().AES256Encrypt(Key, "Back end 백엔드"));
        Assert.Equal("Back end 백엔드", new AESLibrayClass().AES256Decrypt(Key, Cipher));
    }

    [Fact]
    public void KeyOfWrongLengthThrows()
    {
        Assert.Throws<CryptographicException>(() => new AESLibrayClass().AES256Encrypt("short key", "text"));
    }
}
