// Stands in for the MD5Managed hash class: handed on to System.Security.Cryptography.MD5.
using System.Security.Cryptography;

public class MD5Managed
{
    public byte[] ComputeHash(byte[] buffer)
    {
        return MD5.HashData(buffer);
    }
}
