using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encryption and text encoding of profile data.
/// </summary>
public static class ProfileUtility
{
    private const int ChecksumLength = 4;

    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("iMagicka.Profile.Key"));

    /// <summary>
    /// Encrypts everything in input (from its start) and writes it to output.
    /// </summary>
    public static void EncryptStream(Stream input, Stream output)
    {
        if (input.CanSeek)
            input.Position = 0;

        using (Aes aes = Aes.Create())
        {
            aes.Key = Key;
            aes.GenerateIV();
            output.Write(aes.IV, 0, aes.IV.Length);

            using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, true))
            {
                input.CopyTo(crypto);
            }
        }
    }

    /// <summary>
    /// Decrypts input and writes it to output, leaving output at its start for reading.
    /// </summary>
    public static void DecryptStream(Stream input, Stream output)
    {
        using (Aes aes = Aes.Create())
        {
            byte[] iv = new byte[aes.BlockSize / 8];
            if (input.Read(iv, 0, iv.Length) != iv.Length)
                throw new IOException("Encrypted data is too short.");

            aes.Key = Key;
            aes.IV = iv;

            using (CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read, true))
            {
                crypto.CopyTo(output);
            }
        }

        if (output.CanSeek)
            output.Position = 0;
    }

    /// <summary>
    /// Encodes data as base64 text, optionally with a checksum of the data appended.
    /// </summary>
    public static string Base64Encode(byte[] data, bool withChecksum)
    {
        if (!withChecksum)
            return Convert.ToBase64String(data);

        byte[] all = new byte[data.Length + ChecksumLength];
        Buffer.BlockCopy(data, 0, all, 0, data.Length);
        Buffer.BlockCopy(Checksum(data, data.Length), 0, all, data.Length, ChecksumLength);
        return Convert.ToBase64String(all);
    }

    /// <summary>
    /// Decodes base64 text. Returns false if the text is not base64 or the checksum does not match.
    /// </summary>
    public static bool Base64Decode(string text, out byte[] data, bool withChecksum)
    {
        data = null;
        byte[] all;
        try
        {
            all = Convert.FromBase64String(text ?? string.Empty);
        }
        catch (FormatException)
        {
            return false;
        }

        if (!withChecksum)
        {
            data = all;
            return true;
        }

        int length = all.Length - ChecksumLength;
        if (length < 0)
            return false;

        byte[] sum = Checksum(all, length);
        for (int i = 0; i < ChecksumLength; i++)
        {
            if (sum[i] != all[length + i])
                return false;
        }

        data = new byte[length];
        Buffer.BlockCopy(all, 0, data, 0, length);
        return true;
    }

    private static byte[] Checksum(byte[] data, int length)
    {
        using (SHA256 sha = SHA256.Create())
            return sha.ComputeHash(data, 0, length);
    }
}
