/*
 * Creates and reads short expiring tokens encrypted with a 16-byte key. CreateToken prefixes the
 * payload with a 4-byte expiration in seconds after _dateOffset and takes the MD5 hash of that
 * clear text. It uses the hash as the CBC IV and writes it in front of the Rijndael ciphertext,
 * then Base64-encodes the result with '-' and '_' for '+' and '/' and no padding. DecipherToken
 * undoes each step, rejecting tokens whose recomputed hash differs or whose time has passed, and
 * returns the payload. Keys come from configuration, a per-process random value or GenerateKey;
 * string and ProtoBuf overloads wrap the byte-array pair.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using ProtoBuf;

namespace Welneza.Common.Utility.Helpers
{
    public static class TokenHelper
    {
        #region Const

        private const string AppConfigSharedKey = "shared-token-key";

        /// <summary>
        /// Sizes in bits: 128 / 8 gives the 16-byte key, and the 16-byte MD5 hash matches the block
        /// size so it can act as the IV.
        /// </summary>
        private const int KeySize = 128;

        private const int BlockSize = 128;
        #endregion Const

        #region Fields

        /// <summary>
        /// Epoch for the expiration field; a signed 32-bit count of seconds from it spans about 68
        /// years.
        /// </summary>
        private static readonly DateTime _dateOffset = new DateTime(2015, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static byte[] _defaultKey;

        private static byte[] _sessionKey;
        #endregion Fields

        #region Properties

        public static byte[] SharedTokenKey
        {
            get
            {
                // Cached only after the configured value passes all checks; a failing value is
                // read and rejected again on every access.
                if(_defaultKey == null)
                {
                    string sharedKey = ConfigurationManager.AppSettings[AppConfigSharedKey];
                    if(sharedKey == null)
                    {
                        throw new ConfigurationErrorsException("Key 'shared-token-key' is not set.");
                    }

                    byte[] sharedKeyData;
                    try
                    {
                        // Accepts standard Base64 or the '-'/'_' form, with or without padding: a
                        // 22-character unpadded key has length % 4 == 2 and gets "==" before
                        // decoding to 16 bytes.
                        sharedKeyData = Convert.FromBase64String(ToBase64(sharedKey));
                    }
                    catch(Exception exc)
                    {
                        throw new ConfigurationErrorsException("Key 'shared-token-key' is not in BASE64 format.", exc);
                    }

                    if(sharedKeyData.Length != 16)
                    {
                        throw new ConfigurationErrorsException("The specified key in 'shared-token-key' has an invalid size.");
                    }

                    _defaultKey = sharedKeyData;
                }

                return _defaultKey;
            }
        }


        /// <summary>
        /// Generates a random key, the first time this property is accessed or returns the previously
        /// generated value otherwise.
        /// </summary>
        public static byte[] SessionKey
        {
            get
            {
                if(_sessionKey == null)
                {
                    // Created on first access and reused afterwards, so tokens made with it stay
                    // readable until the process ends.
                    _sessionKey = GenerateKey();
                }

                return _sessionKey;
            }
        }
        #endregion Properties

        #region Public Methods and Operators

        public static byte[] GenerateKey()
        {
            var result = new byte[KeySize / 8];
            // Fills KeySize / 8 = 16 bytes from the cryptographic random number generator.
            new RNGCryptoServiceProvider().GetBytes(result);
            return result;
        }


        public static string CreateToken(byte[] key, byte[] payload, DateTime utcExpiration)
        {
            if(key == null) throw new ArgumentNullException(nameof(key));
            if(key.Length != KeySize / 8) throw new ArgumentOutOfRangeException(nameof(key), key.Length, $"The key should be {KeySize / 8} bytes in size.");
            if(payload == null) throw new ArgumentNullException(nameof(payload));
            // The expiration must lie after UTC now and no more than one year ahead.
            if(utcExpiration <= DateTime.UtcNow) throw new ArgumentOutOfRangeException(nameof(utcExpiration), utcExpiration, "The token should expire in the future.");
            if(utcExpiration > DateTime.UtcNow.AddYears(1)) throw new ArgumentOutOfRangeException(nameof(utcExpiration), utcExpiration, "The token should expire within a year.");

            // Convert expiration into 32-bit signed integer.
            TimeSpan difference = utcExpiration - _dateOffset;
            // The cast truncates toward zero: an expiration 90.7 seconds after the epoch stores
            // 90, as four bytes in the machine's byte order.
            byte[] expiration = BitConverter.GetBytes((int)difference.TotalSeconds);

            // Prepare RIJNDAEL with specified key.
            var rm = new RijndaelManaged();
            rm.KeySize = KeySize;
            rm.BlockSize = BlockSize;
            // CBC with the default PKCS7 padding, so a 4-byte expiration plus a 10-byte payload
            // encrypts to one 16-byte block.
            rm.Mode = CipherMode.CBC;
            rm.Key = key;

            // Prefix unencrypted data payload with expiration bytes.
            byte[] clearText = expiration.Concat(payload).ToArray();

            // Calculate the MD5 hash for the complete clear text token to
            // make sure that the receiver can determine whether the token
            // is invalid.
            byte[] hashSignature = new MD5CryptoServiceProvider().ComputeHash(clearText);

            // The hash doubles as IV, because AES needs the same IV
            // to decrypt the cipher text.
            ICryptoTransform encrypt = rm.CreateEncryptor(rm.Key, hashSignature);

            // Output layout is 16 hash bytes in the clear, then the ciphertext; the 32 bytes of
            // the example above give 44 Base64 characters, trimmed to 43.
            using(var mem = new MemoryStream())
            {
                // Write the header into the stream.
                mem.Write(hashSignature, 0, hashSignature.Length);

                using(var encryptcs = new CryptoStream(mem, encrypt, CryptoStreamMode.Write))
                {
                    // Write encrypted data into the stream.
                    encryptcs.Write(clearText, 0, clearText.Length);
                    // FlushFinalBlock writes the padded last block, which must reach mem before
                    // ToArray reads it.
                    encryptcs.FlushFinalBlock();

                    // Return Base64-encoded byte array.
                    return UrlSafeBase64(Convert.ToBase64String(mem.ToArray()));
                }
            }
        }


        public static byte[] DecipherToken(byte[] key, string token)
        {
            if(key == null) throw new ArgumentNullException(nameof(key));
            if(key.Length != KeySize / 8) throw new ArgumentOutOfRangeException(nameof(key), key.Length, $"The key should be {KeySize / 8} bytes in size.");
            if(token == null) throw new ArgumentNullException(nameof(token));

            // Restores standard Base64; the 43-character token from the example has length % 4 ==
            // 3 and gets one '='.
            token = ToBase64(token);

            // Make sure token can be decoded from Base64-encoding.
            byte[] tokenBytes;
            try
            {
                tokenBytes = Convert.FromBase64String(token);
            }
            catch(Exception)
            {
                throw new SecurityTokenException("Token '" + token + "' cannot be decoded to binary text.");
            }

            // Make sure token is large enough to store an IV, hash of payload
            // and expiration date.
            if(tokenBytes.Length < KeySize / 8)
            {
                // Only the 16-byte header is required here; a token with nothing after it fails
                // later in decryption or the hash comparison.
                throw new SecurityTokenException("Token '" + token + "' is too small to hold the IV.");
            }

            // IV and hash are same bytes.
            byte[] ivHashBytes = tokenBytes.Take(KeySize / 8).ToArray();

            // Prepare RIJNDAEL to decrypt the token.
            var rm = new RijndaelManaged();
            rm.KeySize = KeySize;
            rm.BlockSize = BlockSize;
            rm.Mode = CipherMode.CBC;
            rm.Key = key;

            // ICryptoTransform expects all data encrypted in one stage.
            ICryptoTransform decrypt = rm.CreateDecryptor(rm.Key, ivHashBytes);

            byte[] clearText;

            try
            {
                using(var mem = new MemoryStream())
                using(var decryptcs = new CryptoStream(mem, decrypt, CryptoStreamMode.Write))
                {
                    // Decrypts everything after the 16-byte header; a padding failure here is
                    // wrapped below as SecurityTokenException.
                    decryptcs.Write(tokenBytes, KeySize / 8, tokenBytes.Length - KeySize / 8);
                    decryptcs.FlushFinalBlock();
                    clearText = mem.ToArray();
                }
            }
            catch(Exception exc)
            {
                throw new SecurityTokenException("Token '" + token + "' contains invalid cipher-data.", exc);
            }

            // Compare hashes between received token and calculated hash based
            // on clear text.
            byte[] calcHash = new MD5CryptoServiceProvider().ComputeHash(clearText);
            // Rejects decrypted text whose MD5 differs from the header, compared element by
            // element.
            if(!StructuralComparisons.StructuralEqualityComparer.Equals(ivHashBytes, calcHash))
            {
                throw new SecurityTokenException("Token '" + token + "' contains an invalid hash.");
            }

            // Decipher 32-bit expiration date.
            if(clearText.Length < 4)
            {
                throw new SecurityTokenException("Token '" + token + "' too short to hold the expiration date.");
            }

            {
                // Reads the four bytes back with BitConverter, matching how CreateToken wrote
                // them, and adds them as seconds to _dateOffset.
                DateTime expires = _dateOffset.AddSeconds(BitConverter.ToInt32(clearText, startIndex: 0));
                // Expired when the time is at or before UTC now; the exception carries the
                // expiration time.
                if(expires <= DateTime.UtcNow)
                {
                    throw new SecurityTokenExpiredException($"Token '{token}' expired at {expires} (UTC).");
                }

                // The payload is everything after the 4-byte prefix and may be empty.
                return clearText.Skip(4).ToArray();
            }
        }


        public static string CreateToken(byte[] key, string data, DateTime utcExpiration)
        {
            // Text payloads are UTF-8, matching DecipherTokenAsString.
            return CreateToken(key, System.Text.Encoding.UTF8.GetBytes(data), utcExpiration);
        }


        public static string CreateToken<T>(byte[] key, T data, DateTime utcExpiration)
        {
            using(var ms = new MemoryStream())
            {
                // Serialized with ProtoBuf, so DecipherToken<T> must be called with the same T to
                // read it back.
                Serializer.Serialize(ms, data);
                return CreateToken(key, ms.ToArray(), utcExpiration);
            }
        }


        public static T DecipherToken<T>(byte[] key, string token)
        {
            using(var ms = new MemoryStream(DecipherToken(key, token), writable: false))
            {
                return Serializer.Deserialize<T>(ms);
            }
        }


        public static string DecipherTokenAsString(byte[] key, string token)
        {
            return System.Text.Encoding.UTF8.GetString(DecipherToken(key, token));
        }
        #endregion Public Methods and Operators

        #region Methods

        private static string UrlSafeBase64(string base64)
        {
            // Example: "ab+/cd==" becomes "ab-_cd".
            return base64.Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }


        private static string ToBase64(string urlSafe)
        {
            string base64 = urlSafe.Replace('-', '+').Replace('_', '/');
            // Only the missing padding is added: remainder 2 needs "==", 3 needs "=", and 0 or 1
            // pass unchanged, where 1 cannot decode.
            switch(urlSafe.Length % 4)
            {
                case 2: return base64 + "==";
                case 3: return base64 + "=";
                default: return base64;
            }
        }
        #endregion Methods
    }
}
