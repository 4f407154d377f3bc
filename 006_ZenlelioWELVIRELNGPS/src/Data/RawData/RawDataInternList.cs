/*
 * Holds raw-data byte content once per MD5 checksum, so identical files shared by many records are
 * stored a single time. Lookups by checksum return the stored bytes, or null if that checksum was
 * never interned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.RawData;

public class RawDataInternList
{
    private readonly InternList<Guid, InternableRawDataContent> _InternList = new InternList<Guid, InternableRawDataContent>((InternableRawDataContent r) => r.Md5Checksum);

    public void Intern(IEnumerable<Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData> items)
    {
        IEnumerable<InternableRawDataContent> contents = from item in items.FilterNull()
                                                       select new InternableRawDataContent(item.Data, item.MD5);
        _InternList.Intern(contents);
    }

    public byte[] GetRawDataContent(Guid md5Checksum)
    {
        // The probe carries an empty array because the intern list is keyed only on Md5Checksum,
        // so the data plays no part in finding the entry.
        InternableRawDataContent entry = new InternableRawDataContent(new byte[0], md5Checksum);
        if (_InternList.TryFindInternedEntry(entry, out InternableRawDataContent existing))
        {
            return existing.Data;
        }

        return null;
    }
}
