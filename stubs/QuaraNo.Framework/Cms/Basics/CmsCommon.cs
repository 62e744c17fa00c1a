// Replacement of part of the maker's framework (QuaraNo.Cms.Common): accounts and the encrypted id serializer.
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;

namespace QuaraNo.Cms.Common;

/// <summary>An account of the CMS.</summary>
public interface iAccountModel
{
    uint? Id { get; }
}

/// <summary>A plain account for hosts.</summary>
public class AccountModel : iAccountModel
{
    public uint? Id { get; set; }
    public string Name { get; set; }
}

/// <summary>Writes a uint? or List&lt;uint&gt; as an authenticated, encrypted string (AES-GCM, base64url of nonce|ciphertext|tag) and reads it back.</summary>
public class EncryptedSerializer : JsonConverter
{
    private const int NonceSize = 12, TagSize = 16;

    /// <summary>The 256-bit key; the host sets it (or calls SetKey).</summary>
    public static byte[] Key { get; set; }

    /// <summary>Sets Key to the SHA-256 of the passphrase.</summary>
    public static void SetKey(string passphrase) => Key = SHA256.HashData(Encoding.UTF8.GetBytes(passphrase));

    private static AesGcm Cipher() =>
        new(Key ?? throw new InvalidOperationException("EncryptedSerializer.Key is not set."), TagSize);

    public override bool CanConvert(Type objectType) =>
        objectType == typeof(uint?) || objectType == typeof(uint) || objectType == typeof(List<uint>);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }
        byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        byte[] data = new byte[NonceSize + plain.Length + TagSize];
        Span<byte> nonce = data.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using AesGcm aes = Cipher();
        aes.Encrypt(nonce, plain, data.AsSpan(NonceSize, plain.Length), data.AsSpan(NonceSize + plain.Length));
        writer.WriteValue(WebEncoders.Base64UrlEncode(data));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }
        using AesGcm aes = Cipher();
        try
        {
            byte[] data = WebEncoders.Base64UrlDecode((string)reader.Value);
            byte[] plain = new byte[data.Length - NonceSize - TagSize];
            aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize, plain.Length), data.AsSpan(NonceSize + plain.Length), plain);
            return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(plain), objectType);
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException or OverflowException or InvalidCastException or JsonException)
        {
            throw new JsonSerializationException($"Invalid encrypted value at {reader.Path}.", ex);
        }
    }
}
