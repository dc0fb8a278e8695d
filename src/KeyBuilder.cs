/*
 * Assembles one string from five constant pieces in a fixed order: c2, processed c3, c4, processed
 * c1, then c5 without its first character. The two processed pieces are Base64-decoded to UTF-8
 * text and XORed character by character with a repeating key.
 */
using UnityEngine;
using System.Text;

public class KeyBuilder
{
    private const string c1 = "IxJ1TWY+CQp0LwgWVF1aAhASAV54bBwGChVsFiIjD31yLTRPFxNpWkkwAj5xOSJWTF8IMA5EFwlIdVw4OTxGBw1OcQ==";
    private const string c2 = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA2rFsAZF3kcqyX6Wz1crNx6L";
    private const string c3 = "JQttQVdjBwMkNjAIG0cnBhQBCFEbXFdSRSBeDkMXAy1lCUF/fSAVHgAaX3ZQChtff3NRQh0oEysJAF1JCg9wclJlfScsEgJfI3U=";
    private const string c4 = "PwtQuXM3w/ORCJ8VctXjPpac1xB9D4s3CLYj+GcrgwZDb/XeHQD7iRSltZLmc65zHdrDdm/dQGAiNdJ0pyuVG61dYyeskA7T3Q";
    private const string c5 = "WG9LhQTx/dnqvYliovEdIk1PO5gJcIcOoxqYjUuRxkeqPw6FStXbGtdUuW5aGClUO42+pPlD5aiCJDGzQIDAQAB";

    public KeyBuilder()
    { }
    public string BuildPublicKey()
    {
        return c2 + process(Base64Decode(c3), "nc58942nfqakl1f") + c4 + process(Base64Decode(c1), "mg043tnl5nne960gew") + string.Empty + c5.Remove(0, 1);
    }

    /// <summary>
    /// XORs each character with key[i % key.Length]; with a 15-character key, character 15 reuses
    /// key[0]. Applying it twice with the same key restores the input, and empty input gives an
    /// empty string.
    /// </summary>
    private string process(string pieceToEncrypt, string key)
    {
        StringBuilder result = new StringBuilder();
        for (int i = 0; i < pieceToEncrypt.Length; i++)
        {
            result.Append((char)(pieceToEncrypt[i] ^ key[i % key.Length]));
        }
        return result.ToString();
    }

    private string Base64Encode(string inputString)
    {
        if (inputString != null)
        {
            byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(inputString);
            return System.Convert.ToBase64String(inputByteArray);
        }
        return null;
    }

    /// <summary>
    /// Returns null for null input; Convert.FromBase64String throws FormatException on malformed
    /// text.
    /// </summary>
    private string Base64Decode(string inputString)
    {
        if (inputString != null)
        {
            byte[] textAsBytes = System.Convert.FromBase64String(inputString);
            return System.Text.Encoding.UTF8.GetString(textAsBytes);
        }
        return null;
    }


}
