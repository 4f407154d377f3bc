/*
 * Pairs a non-null byte array with an MD5 checksum held as a Guid; the constructor does not check
 * that the two match.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public sealed class InternableRawDataContent
    {
        public InternableRawDataContent(byte[] data, Guid md5Checksum)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Md5Checksum = md5Checksum;
        }

        public Guid Md5Checksum { get; }

        public byte[] Data { get; }
    }
}
