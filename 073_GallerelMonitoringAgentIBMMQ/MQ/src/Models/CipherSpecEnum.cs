namespace Gallerel.Libraries.IBM.MQ.Models
{
    /// <summary>
    /// The CipherSpec names a TLS channel accepts; settings name one and the agents check it against
    /// these names before connecting.
    /// </summary>
    public enum CipherSpecEnum
    {
        ANY_TLS12,
        ANY_TLS12_OR_HIGHER,
        ANY_TLS13,
        ANY_TLS13_OR_HIGHER,
        TLS_AES_128_GCM_SHA256,
        TLS_AES_256_GCM_SHA384,
        TLS_CHACHA20_POLY1305_SHA256,
        TLS_RSA_WITH_AES_128_CBC_SHA256,
        TLS_RSA_WITH_AES_256_CBC_SHA256,
        TLS_RSA_WITH_AES_128_GCM_SHA256,
        TLS_RSA_WITH_AES_256_GCM_SHA384,
        ECDHE_ECDSA_AES_128_CBC_SHA256,
        ECDHE_ECDSA_AES_256_CBC_SHA384,
        ECDHE_ECDSA_AES_128_GCM_SHA256,
        ECDHE_ECDSA_AES_256_GCM_SHA384,
        ECDHE_RSA_AES_128_CBC_SHA256,
        ECDHE_RSA_AES_256_CBC_SHA384,
        ECDHE_RSA_AES_128_GCM_SHA256,
        ECDHE_RSA_AES_256_GCM_SHA384
    }
}
