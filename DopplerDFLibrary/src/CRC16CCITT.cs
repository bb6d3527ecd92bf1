/*
 * Computes table-driven CRCs over byte arrays. CRCCalculator builds one CrcCalc on first use: a
 * 16-bit reflected CRC with polynomial 0x8005, zero start value and zero final XOR. Each CalcCRC
 * call wraps that CrcCalc in a fresh Crc, feeds it the bytes one at a time and returns the running
 * value. CrcCalc builds its 256-entry lookup table once in InitCalc, from either a Crst preset or
 * explicit parameters. Crc keeps only the current value and asks CrcCalc to fold in each byte.
 */
using System;

namespace DopplerDFLibrary
{
public static class CRCCalculator
{
    /// <summary>
    /// Shared by every CalcCRC overload and built by whichever one runs first.
    /// </summary>
    static CrcCalc crcCalc;

        public static void InitialzeCRC()
        {
            crcCalc = new CrcCalc(0x8005, 0x0000, 0x0000, 1, 16); // CRC16 ARC
        }
        /// <summary>
        /// endIndex is inclusive: startIndex 0 and endIndex 3 covers four bytes, and an index past
        /// the array end throws IndexOutOfRangeException.
        /// </summary>
        public static UInt32 CalcCRC(byte[] data, UInt32 startIndex, UInt32 endIndex)
    {
        if(crcCalc == null)
            {
                InitialzeCRC();
        }

        Crc crc = new Crc(crcCalc);
        for (UInt32 i = startIndex; i <= endIndex; i++)
        {
            crc.Add(data[i]);
        }
        return (UInt32)crc.crcGet();

    }
        public static UInt32 CalcCRC(byte[] data)
        {
            if (crcCalc == null)
            {
                InitialzeCRC();
            }

            Crc crc = new Crc(crcCalc);
            foreach (Byte b in data)
            {
                crc.Add(b);
            }
            return (UInt32)crc.crcGet();
        }
        /// <summary>
        /// bLeading is folded in before the array, so the result equals CalcCRC over an array that
        /// starts with that byte.
        /// </summary>
        public static UInt32 CalcCRC(Byte bLeading, byte[] data)
        {
            if (crcCalc == null)
            {
                InitialzeCRC();
            }

            Crc crc = new Crc(crcCalc);
            crc.Add(bLeading);
            foreach (Byte b in data)
            {
                crc.Add(b);
            }
            return (UInt32)crc.crcGet();
        }
    }

    /// <summary>
    /// Holds one running CRC value; the constructor resets it through NewCrc, so each instance
    /// covers one fresh message.
    /// </summary>
    class Crc
    {
        /// <summary>
        /// Kept with finalXor already applied, so crcGet returns a finished CRC after any number of
        /// Add calls.
        /// </summary>
        private UInt64 crc;
        private CrcCalc crccalc;

        public UInt64 crcGet()
        {
            return crc;
        }

        public void Add(byte sCrc)
        {
            crc = crccalc.Add(crc, sCrc);
        }

        public void NewCrc()
        {
            crc = crccalc.Init();
        }

        public Crc(CrcCalc crccalcNew)
        {
            crccalc = crccalcNew;
            NewCrc();
        }
    }

public class CrcCalc
    {
    public enum Crst
    {
        Crc16, Crc32, JamCrc, XModemCrc, ZModemCrc16, ZModemCrc32
    }

    UInt64[] table;

    UInt64 polynomial;
    UInt64 initialValue;
    UInt64 finalXor;

    byte reflectFlag;
    byte width;

    /// <summary>
    /// Reverses the low w bits and drops any higher ones; for example Reflect(0x01, 8) gives 0x80.
    /// </summary>
    static UInt64 Reflect(UInt64 toref, byte w)
    {
        UInt64 reflected = 0;
        for (int i = 1; i < w + 1; i++)
        {
            if ((toref & 1) != 0)
                reflected |= 1UL << (w - i);
            toref >>= 1;
        }
        return reflected;
    }

            public UInt64 Add(UInt64 crc, byte sCrc)
    {
        // Removes the final XOR carried in the stored value before the table step; the XOR is put
        // back after it.
        crc ^= finalXor;
        if (reflectFlag != 0)
        {
            // Reflected form: the low byte XORed with the input byte picks the entry, and the
            // value shifts right.
            crc = (crc >> 8) ^ table[(UInt64)(((crc & 0x000000ff) ^ (UInt64)sCrc))];
        }
        else
        {
            // Normal form: the top byte of the width-bit value XORed with the input byte picks the
            // entry, and the value shifts left.
            crc = (crc << 8) ^ table[(UInt64)(((crc >> (width - 8)) & 0x000000ff) ^ ((UInt64)sCrc))];
        }
        crc ^= finalXor;
        // Keeps only the low width bits; e.g. width 16 gives 0xFFFF.
        return crc & ((UInt64)(0xFFFFFFFF >> (32 - width)));
    }

    public UInt64 Init()
    {
        // The start value is pre-XORed with finalXor to match the form Add expects, and in
        // reflected mode it is bit-reversed first.
        return (UInt64)(((reflectFlag == 0) ? (initialValue ^ finalXor) : (Reflect(initialValue, width) ^ finalXor)));
    }

    public CrcCalc(Crst crst)
    {
        table = new UInt64[0x100];
        // XModemCrc and ZModemCrc16 get identical settings, as do Crc32 and ZModemCrc32.
        switch(crst)
        {
            case Crst.Crc16:
                InitCalc(0x1021, 0xffff, 0x0000, 0, 16);
                break;
            case Crst.Crc32:
                InitCalc(0x04c11db7, 0xffffffff, 0xffffffff, 1, 32);
                break;
            case Crst.JamCrc:
                InitCalc(0x04c11db7, 0xffffffff, 0x00000000, 1, 32);
                break;
            case Crst.XModemCrc:
                InitCalc(0x1021, 0x0000, 0x0000, 0, 16);    // Use CCITT polynomial
                break;
            case Crst.ZModemCrc16:
                InitCalc(0x1021, 0x0000, 0x0000, 0, 16);
                break;
            case Crst.ZModemCrc32:
                InitCalc(0x04c11db7, 0xffffffff, 0xffffffff, 1, 32);
                break;
        }

    }

    public CrcCalc(UInt64 polynomialNew, UInt64 initialValueNew, UInt64 finalXorNew, byte reflectFlagNew, byte widthNew)
    {
        table = new UInt64[0x100];
        InitCalc(polynomialNew, initialValueNew, finalXorNew, reflectFlagNew, widthNew);
    }

    private void InitCalc(UInt64 polynomialNew, UInt64 initialValueNew, UInt64 finalXorNew, byte reflectFlagNew, byte widthNew)
            {
                polynomial = polynomialNew;
                initialValue = initialValueNew;
                finalXor = finalXorNew;
                reflectFlag = reflectFlagNew;
                width = widthNew;

                UInt64 nb;

                for (nb = 0; nb <= 0xff; nb++)
                {
                    // Each entry starts as its byte index moved to the top of the width
                    // (bit-reversed first in reflected mode), so the eight steps below divide it
                    // by the polynomial.
                    table[nb] = (UInt64)((reflectFlag != 0) ? Reflect(nb, 8) : nb) << (width - 0x08);

                    for (UInt64 i = 0; i < 8; i++)
                    {
                        // One division step: shift left, and XOR in the polynomial when bit
                        // width-1 was set before the shift.
                        table[nb] = (UInt64)((table[nb] << 0x01) ^ (((table[nb] & 1UL << (width - 0x01)) != 0) ? polynomial : 0x0));
                    }

                    // Reflected tables are stored bit-reversed across the full width so that Add
                    // can shift right.
                    if (reflectFlag != 0)
                        table[nb] = Reflect(table[nb], width);
                }
            }
        }
}
