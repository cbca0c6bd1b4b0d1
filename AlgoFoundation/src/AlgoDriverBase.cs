using System;

using System.Security.Cryptography.X509Certificates;

using AlbeRo.Viper.DriverInterface;
using AlbeRo.Viper.DriverInterface.Driver;

namespace AlgoFoundation
{
    /// <summary>
    /// This class defines the Update Certificate Type.
    /// </summary>
    public class UpdateCertificateType
    {
        /// <summary>
        /// INVALID is zero, so an unset int field reads as invalid by default. Stored values must
        /// stay 0, 1 and 2.
        /// </summary>
        public const int INVALID  = 0;
        public const int X509     = 1;
        public const int WISUN    = 2;
    }

    /// <summary>
    /// This class defines supported Signature Algorithms.
    /// </summary>
    public class SignatureAlgo
    {
        /// <summary>
        /// These are dotted OID strings, so compare them exactly as text. Any change in digits
        /// names a different algorithm.
        /// </summary>
        public const string SHA256_ECDSA         = "1.2.840.10045.4.3.2";    //sha256ECDSA     
        public const string SHA384_ECDSA         = "1.2.840.10045.4.3.3";    //sha384ECDSA      
        public const string SHA1_RSA             = "1.2.840.113549.1.1.5";   //sha1RSA       
        public const string SHA256_RSA           = "1.2.840.113549.1.1.11";  //sha256RSA  
    }
}
