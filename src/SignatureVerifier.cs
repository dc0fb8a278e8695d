/*
 * Checks an RSA PKCS#1 v1.5 signature over SHA-1 of the UTF-8 data. The key is given as Base64 of
 * a DER public-key structure. Verify rejects empty inputs, pads both Base64 strings to a multiple
 * of four and decodes them. It then reads the modulus and exponent from fixed byte offsets and
 * runs the check.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

public class SignatureVerifier
{
    /// <summary>
    /// Holds the result of the most recent Verify and starts as true.
    /// </summary>
    private bool verified = true;

    public SignatureVerifier() { }
    public bool Verify(string signedData, string signature, string publicKeyBase64)
    {

        // Empty inputs return false before any decoding.
        if (signature.Length == 0)
        {
            Debug.LogWarning("Android : Signature length = 0");
            return false;
        }

        if (publicKeyBase64.Length == 0)
        {
            Debug.LogWarning("Android : Public key length = 0");
            return false;
        }

        // Pads with '=' up to a multiple of 4; for example, length 342 gives 342 % 4 = 2, so two
        // characters are added to reach 344.
        if (signature.Length % 4 > 0)
        {
            Debug.LogWarning("Android : Signature length % 4");
            signature = signature.PadRight(signature.Length + (4 - signature.Length % 4), '=');
        }

        if (publicKeyBase64.Length % 4 > 0)
        {
            Debug.LogWarning("Android : Public key length % 4");
            publicKeyBase64 = publicKeyBase64.PadRight(publicKeyBase64.Length + (4 - publicKeyBase64.Length % 4), '=');
        }

        byte[] SignedData = Encoding.UTF8.GetBytes(signedData);
        byte[] Signature = Convert.FromBase64String(signature);
        byte[] PublicKey = Convert.FromBase64String(publicKeyBase64);



        verified = ValidateWithPublicKeyNoPadding(SignedData, Signature, PublicKey);

        return verified;
    }
    private RSAParameters ExtractPublicKeyFromBytes(byte[] keyBytes)
    {
        RSAParameters RSAKeyInfo = new RSAParameters();

        // Fixed offsets match a 294-byte DER SubjectPublicKeyInfo for a 2048-bit key with a 3-byte
        // exponent. The modulus starts at byte 33, after its leading zero byte, and the exponent
        // follows a two-byte tag and length. Other key sizes or layouts give wrong values or an
        // index exception.
        int modulusOffset = 33;
        int modulusLength = 256;
        int exponentOffset = modulusOffset + modulusLength + 2;//0203
        int exponentLength = 3;

        byte[] modulus = new byte[modulusLength];
        for (int i = 0; i < modulusLength; i++)
        {
            modulus[i] = keyBytes[modulusOffset + i];
        }

        byte[] exponent = new byte[exponentLength];
        for (int i = 0; i < exponentLength; i++)
        {
            exponent[i] = keyBytes[exponentOffset + i];
        }

        RSAKeyInfo.Modulus = modulus;
        RSAKeyInfo.Exponent = exponent;

        return RSAKeyInfo;
    }

    private bool ValidateWithPublicKeyNoPadding(byte[] signedData, byte[] signature, byte[] KeyX509Bin)
    {

        var HashDataSHA1 = SHA1.Create();
        byte[] hashedData = HashDataSHA1.ComputeHash(signedData);

        RSAParameters RSAKeyInfo = ExtractPublicKeyFromBytes(KeyX509Bin);

        // The 2048-bit key generated here is replaced by ImportParameters.
        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
        rsa.ImportParameters(RSAKeyInfo);

        // Despite the method name, the deformatter checks PKCS#1 v1.5 padding against the
        // precomputed SHA-1 hash.
        RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter(rsa);
        rsaDeformatter.SetHashAlgorithm("SHA1");
        return rsaDeformatter.VerifySignature(hashedData, signature);
    }


}
