/*
 * Decodes a DNS response message from raw bytes, reading only the first packet passed in. Parsing
 * is lazy: reading any of the section properties while the header is still null runs Parse. Parse
 * reads the 12-byte header, rejects any response code other than NoError, then walks the question,
 * answer, authority and additional sections in that order. For each record it keeps the name,
 * type, class, TTL and the offset and length of its data. The typed Get...Records methods filter
 * Answers by record type and decode each record's data from the same byte array at the stored
 * offset, following name compression pointers through GetName.
 */
using System;
using System.Collections;
using System.Text;

namespace EvbeDex.DNS.DNSLib
{
  public class DnsAnswer
  {
    /// <summary>
    /// Stays null until Parse runs and acts as the "already parsed" flag for every property below.
    /// Parse assigns it before checking the response code, so after Parse throws, the properties
    /// return without reparsing and the section arrays stay null.
    /// </summary>
    private DnsHeader        header;

    /// <summary>
    /// Question-section entries, parsed with query set to true, so only name, type and class are
    /// filled in and the TTL and data fields keep their defaults.
    /// </summary>
    private ResourceRecord[] queries;
    private ResourceRecord[] answers;
    private ResourceRecord[] nameServers;
    private ResourceRecord[] addtlRecords;

    /// <summary>
    /// Only element 0 is ever read, by Parse and by every typed getter.
    /// </summary>
    private byte[][]         packets;

    public DnsHeader Header
    {
      get
      {
        if ( header == null )
        {
          Parse();
        }
        return header;
      }
    }

    /// <summary>
    /// Like the other section properties, this triggers Parse on first use, so it can throw the
    /// response-code exception.
    /// </summary>
    public ResourceRecord[] Queries
    {
      get
      {
        if ( header == null )
        {
          Parse();
        }
        return queries;
      }
    }

    public ResourceRecord[] Answers
    {
      get
      {
        if ( header == null )
        {
          Parse();
        }
        return answers;
      }
    }

    public ResourceRecord[] NameServers
    {
      get
      {
        if ( header == null )
        {
          Parse();
        }
        return nameServers;
      }
    }

    public ResourceRecord[] AddtlRecords
    {
      get
      {
        if ( header == null )
        {
          Parse();
        }
        return addtlRecords;
      }
    }

    /// <summary>
    /// Keeps the caller's array as given; any packets after the first are ignored.
    /// </summary>
    public DnsAnswer( byte[][] packets)
    {
      this.packets = packets;
    }

    public DnsAnswer( byte[] packet)
    {
      packets = new byte[1][];
      packets[0]=  packet;
    }

    /// <summary>
    /// Each GetResourceRecords call returns the offset just past the section it read, and the next
    /// section starts there. The four calls must therefore stay in wire order.
    /// </summary>
    public void Parse()
    {
      byte[] data = packets[0];

      // The DNS header is a fixed 12 bytes, so the question section always begins at offset 12.
      int index = 12; // Answers (RRs start after 12 byte header).

      header = DnsHeader.Parse( data);

      if ( header.responseCode != DnsResponseCode.NoError)
      {
        throw new Exception( header.responseCode.ToString());
      }

      // Question entries carry no TTL, data length or data, so passing true stops the record parse
      // after the class field.
      index = GetResourceRecords( data, index, header.queryCount, true, out queries);

      index = GetResourceRecords( data, index, header.answerCount, false, out answers);

      index = GetResourceRecords( data, index, header.nameServerCount, false, out nameServers);

      index = GetResourceRecords( data, index, header.addtlRecordsCount, false, out addtlRecords);
    }

    /// <summary>
    /// CNAME data is a single domain name. The whole packet is passed to GetName because a
    /// compression pointer inside the data can refer to any earlier offset in the message.
    /// </summary>
    public CNameRecord[] GetCNameRecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      int index;
      string name;

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.CName)
        {
          index = rr.rDataIndex;
          this.GetName( data, index, 0, out name);
          records.Add( new CNameRecord( name));
        }
      }

      return ( CNameRecord[]) records.ToArray( typeof( CNameRecord));
    }

    /// <summary>
    /// HINFO data is two length-prefixed ASCII strings, CPU first and then OS. Each is read by
    /// taking the length byte at index and copying that many following bytes.
    /// </summary>
    public HInfoRecord[] GetHInfoRecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      byte[] sectionData;
      int index;
      string cpu = "";
      string os = "";

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.HINFO)
        {
          index = rr.rDataIndex;
          sectionData = new byte[data[index]];
          Array.Copy( data, index + 1, sectionData, 0, data[index]);
          cpu = Encoding.ASCII.GetString( sectionData);

          // Skips the length byte and the CPU text. For example, a CPU length byte of 3 at offset
          // 40 puts the OS length byte at 40 + 3 + 1 = 44.
          index = index + data[index] + 1;
          sectionData = new byte[data[index]];

          Array.Copy( data, index + 1, sectionData, 0, data[index]);
          os = Encoding.ASCII.GetString( sectionData);

          records.Add( new HInfoRecord( cpu, os));
        }
      }

      return ( HInfoRecord[]) records.ToArray( typeof( HInfoRecord));
    }

    /// <summary>
    /// MX data is a 16-bit big-endian preference followed by the exchange name, which starts two
    /// bytes into the data.
    /// </summary>
    public MxRecord[] GetMxRecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      int index, preference;
      string name;

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.MX)
        {
          index = rr.rDataIndex;
          preference = Get16bitInt( data, index);
          this.GetName( data, index + 2, 0, out name);
          records.Add( new MxRecord( name, preference));
        }
      }
      // ArrayList.Sort uses the elements' own IComparable implementation, so the returned order is
      // whatever MxRecord's comparison defines.
      records.Sort();
      return ( MxRecord[]) records.ToArray( typeof( MxRecord));
    }

    /// <summary>
    /// NS data is a single, possibly compressed, domain name.
    /// </summary>
    public NsRecord[] GetNsRecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      int index;
      string name;

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.NS)
        {
          index = rr.rDataIndex;
          this.GetName( data, index, 0, out name);
          records.Add( new NsRecord( name));
        }
      }

      return ( NsRecord[]) records.ToArray( typeof( NsRecord));
    }

    /// <summary>
    /// PTR data is a single, possibly compressed, domain name, decoded the same way as NS.
    /// </summary>
    public PtrRecord[] GetPtrRecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      int index;
      string name;

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.PTR)
        {
          index = rr.rDataIndex;
          this.GetName( data, index, 0, out name);
          records.Add( new PtrRecord( name));
        }
      }

      return ( PtrRecord[]) records.ToArray( typeof( PtrRecord));
    }

    /// <summary>
    /// SOA data holds two names followed by five 32-bit big-endian values. GetName returns the
    /// offset after each name, so the numeric fields are read from wherever the second name ends,
    /// even when that name is compressed.
    /// </summary>
    public SoaRecord[] GetSoaRecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      int index;

      string mName, rName;
      uint refreshInterval, minTtl, serial;

      int minToSecs, refToSecs;

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.SOA)
        {
          index = rr.rDataIndex;
          index = this.GetName( data, index, 0, out mName);
          index = this.GetName( data, index, 0, out rName);

          // The five values sit at +0, +4, +8, +12 and +16 after the second name and go to
          // SoaRecord in exactly this read order. GetUInt and GetInt do not move index, so each
          // read is followed by an explicit += 4.
          refreshInterval = GetUInt( data, index);
          index += 4;
          minToSecs = GetInt( data, index);
          index += 4;
          refToSecs = GetInt( data, index);
          index += 4;
          minTtl = (uint) GetInt( data, index); 
          index += 4;
          serial = GetUInt( data, index);
          index += 4;

          records.Add( new SoaRecord( mName, rName, refreshInterval, minToSecs, refToSecs, (int) minTtl, serial));
        }
      }

      return ( SoaRecord[]) records.ToArray( typeof( SoaRecord));
    }

    /// <summary>
    /// TXT data is a run of length-prefixed strings that fills exactly rDataLength bytes. Each
    /// record yields one TxtRecord holding all of its strings.
    /// </summary>
    public TxtRecord[] GetTxtRecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      byte[] sub;

      int index, endSection;
      
      ArrayList strings = new ArrayList();

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.TXT)
        {
          index = rr.rDataIndex;
          // The list is reused for every TXT record. ToArray copies its contents out before the
          // next Clear, so earlier records keep their strings.
          strings.Clear();

          while ( index < rr.rDataIndex + rr.rDataLength)
          {
            // For example, data bytes 2 'h' 'i' 1 'x' give "hi" and then "x". The offset moves 0 →
            // 3 → 5 and stops at the data length of 5.
            endSection = data[index++];
            sub = new byte[endSection];
            Array.Copy( data, index, sub, 0, endSection);
            strings.Add( Encoding.ASCII.GetString( sub));
            index += endSection;
          }
          records.Add( new TxtRecord((string[]) strings.ToArray( typeof( string))));
        }
      }

      return ( TxtRecord[]) records.ToArray( typeof( TxtRecord));
    }

    public ARecord[] GetARecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      int index, ip;

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.A)
        {
          index = rr.rDataIndex;
          ip = GetInt( data, index);
          records.Add( new ARecord( ip));
        }
      }
      return ( ARecord[]) records.ToArray( typeof( ARecord));

    }

    /// <summary>
    /// WKS data is read as a 32-bit address, a 16-bit value taken from the same starting offset,
    /// and then the bytes after the first six, which are copied as the bitmap. A data length below
    /// 6 makes the array size negative and throws.
    /// </summary>
    public WksRecord[] GetWksRecords()
    {
      ArrayList records = new ArrayList();
      byte[] data = packets[0];
      byte[] sub;
      int index, ip, port;

      foreach ( ResourceRecord rr in this.Answers)
      {
        if ( rr.type == ResourceRecordType.WKS)
        {
          index = rr.rDataIndex;
          ip = GetInt( data, index);
          port = Get16bitInt( data, index);
          index += 6;
          sub = new byte[rr.rDataLength-6];
          Array.Copy(  data, index, sub, 0, rr.rDataLength - 6);
          records.Add( new WksRecord( ip, port, sub));
        }
      }

      return ( WksRecord[]) records.ToArray( typeof( WksRecord));
    }

    //Private Functions
    private int GetResourceRecords( byte[] data, int index, int count, bool query, out ResourceRecord[] resourceRecords)
    {
      // Reads count consecutive records starting at index and returns the offset just past the
      // last one. A count of zero gives an empty array and returns index unchanged.
      ArrayList records = new ArrayList();
      ResourceRecord record;

      for ( int i = 0; i <count; i++)
      {
        index = this.GetResourceRecord( data, index, query, out record);
        records.Add( record);
      }

      resourceRecords = ( ResourceRecord[]) records.ToArray( typeof( ResourceRecord));

      return index;
    }

    /// <summary>
    /// The record layout is the name, a 16-bit type, a 16-bit class and, for non-question entries,
    /// a 32-bit TTL and a 16-bit data length. The data itself is not decoded here; only its
    /// absolute offset and length are stored, and it is skipped.
    /// </summary>
    private int GetResourceRecord( byte[] data, int index, bool query, out ResourceRecord resourceRecord)
    {
      resourceRecord = new ResourceRecord();
      string name = "";

      index = this.GetName( data, index, 0, out name);

      int type = data[index++] << 8;
      type += data[index++];

      int classification = data[index++] << 8;
      classification += data[index++];

      resourceRecord.name = name;
      resourceRecord.type = ( ResourceRecordType)type;
      resourceRecord.classification = ( DnsClass) classification;

      if ( query)
      {
        return index;
      }

      // Built as a signed int, so a TTL whose top byte is 128 or more comes out negative.
      int ttl = data[index++] << 24;
      ttl += data[index++] << 16;
      ttl += data[index++] << 8;
      ttl += data[index++];

      // Big-endian: the bytes 0x00 0x04 give a data length of 4, so the next record starts 4 bytes
      // past rDataIndex.
      int rDataLength = data[index++] << 8;
      rDataLength += data[index++];

      // An absolute offset into packets[0]. The typed getters index the same array with it, so it
      // is only meaningful against that packet.
      int rDataIndex = index;

      index += rDataLength;

      resourceRecord.ttl = ttl;
      resourceRecord.rDataLength = rDataLength;
      resourceRecord.rDataIndex = rDataIndex;
      
      return index;
    }

    /// <summary>
    /// Reads a domain name as length-prefixed ASCII labels joined by dots, ending at a zero byte or
    /// at a compression pointer. It returns the offset just past the name at its original position.
    /// The root name, a lone zero byte, gives "".
    /// </summary>
    private int GetName( byte[] data, int index, int depth, out string name)
    {
      name = "";

      // Each followed pointer adds one to depth, so pointer chains or loops deeper than 10 throw
      // instead of recursing without end.
      if ( depth > 10)
      {
        throw new Exception( "Resursive depth for extracting an rr name has been exceeded.");
      }

      string retName;
      int length = data[index++];

      while ( length != 0)
      {
        // Check to see if first octet = 1100 0000 if so then a pointer else a label.
        if ( ( length & 192) == 192)
        {
          // The low 6 bits of the first byte and the whole next byte form a 14-bit offset. For
          // example, 0xC0 0x0C gives (0 << 8) + 12 = 12, the first byte after the header.
          int newIndex = ( length & ~192) << 8;
          newIndex += data[index++];
        
          this.GetName( data, newIndex, depth + 1, out retName);
       
          name += retName;
          // A pointer always ends a name, so the returned offset is just past the two pointer
          // bytes, not the end of the name at the target.
          return index;
        }
        else
        {
          retName = Encoding.ASCII.GetString( data, index, length);
          index += length;
        
          length = data[index++];

          name += length > 0 ? retName + "." : retName;

        }
      }

      return index;
    }

    /// <summary>
    /// Reads four bytes big-endian as an unsigned value. index is a copy, so the caller's offset
    /// does not move.
    /// </summary>
    private uint GetUInt( byte[] data, int index)
    {
      uint time = ( uint) data[index++] << 24;
      time += ( uint) data[index++] << 16;
      time += ( uint) data[index++] << 8;
      time += data[index++];

      return time;
    }

    /// <summary>
    /// Same byte order as GetUInt but signed, so values of 2^31 or more wrap to negative numbers.
    /// </summary>
    private int GetInt( byte[] data, int index)
    {
      int time = data[index++] << 24;
      time += data[index++] << 16;
      time += data[index++] << 8;
      time += data[index++];

      return time;
    }

    /// <summary>
    /// Reads two bytes big-endian, giving 0 to 65535. The caller's offset does not move.
    /// </summary>
    private int Get16bitInt( byte[] data, int index)
    {
      int intValue = data[index++] << 8;
      intValue += data[index++];

      return intValue;
    }
  }
}
