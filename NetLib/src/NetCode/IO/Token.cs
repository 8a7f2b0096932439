/*
 * Holds a connect token's raw bytes with their Base64 text, and builds new tokens through the
 * native generator, which fills a fixed-size buffer.
 */
using System;

namespace NetCode.IO {
public class Token {
    public byte[] TokenBytes { get; private set; }

    public string TokenString { get; private set; }

    public Token(byte[] token) {
        TokenBytes = token;
        TokenString = Convert.ToBase64String(token);
    }

    public static Token Generate(string[] publicServerAddresses, string[] internalServerAddresses, int expireSeconds, int timeoutSeconds, ulong clientId, ulong protocolId, ulong sequence, byte[] privateKey, bool useNext) {
        if (publicServerAddresses.Length != internalServerAddresses.Length)
            throw new ArgumentException("publicServerAddresses and internalServerAddresses must be the same length");

        var tokenData = new byte[Native.NETCODE_CONNECT_TOKEN_BYTES];

        int numServerAddresses = publicServerAddresses.Length;

        byte[] userData = new byte[Native.NETCODE_USER_DATA_BYTES];
        // Only the first user-data byte is set, to 1 or 0 from useNext; the rest stay zero.
        userData[0] = (byte)(useNext ? 1 : 0);

        var errorCode = Native.netcode_generate_connect_token(numServerAddresses, publicServerAddresses, internalServerAddresses, expireSeconds, timeoutSeconds, clientId, protocolId, privateKey, userData, tokenData);
        // The native generator reports success as 1; any other code throws instead of returning a
        // partly filled token.
        if (errorCode != 1)
            throw new NetLib.NetLibException(NetLib.NetLibException.ErrorCode.InternalError, "Could not generate connect token");

        return new Token(tokenData);
    }
}
}
