using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using Garviza.IO.Util;

namespace Garviza.IO.Devices.Types.ProtocolFieldsHelper
{
    /// <summary>
    /// One configuration value of a device, bound to a register (Function, Index). Values taken
    /// from a block that was read are decoded at once; coefficients (F30) are read from the device
    /// when first used and kept, so a restored device needs no bus.
    /// </summary>
    public class ProtocolField
    {
        public ProtocolField()
        {
        }

        protected ProtocolField(Device dev, int function, int index, SecurityLevel rSec, SecurityLevel wSec)
        {
            Device = dev;
            Function = function;
            Index = index;
            ReadSecurity = rSec;
            WriteSecurity = wSec;
        }

        [XmlIgnore]
        public Device Device { get; set; }

        // register function (30, 100, 106) and coefficient address or block number
        public int Function { get; set; }
        public int Index { get; set; }
        public SecurityLevel ReadSecurity { get; set; }
        public SecurityLevel WriteSecurity { get; set; }

        public double Value { get; set; }
        public bool IsRead { get; set; }

        protected virtual double Read()
        {
            return Value;
        }

        public virtual double ToDouble()
        {
            if (!IsRead)
            {
                Value = Read();
                IsRead = true;
            }
            return Value;
        }

        public virtual byte ToByte()
        {
            return (byte)ToDouble();
        }

        public virtual bool ToBoolean()
        {
            return ToDouble() != 0;
        }

        public override string ToString()
        {
            return ToDouble().ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Float coefficient (F30/F31).</summary>
    public class F30Double : ProtocolField
    {
        public F30Double()
        {
        }

        public F30Double(Device dev, int adr, SecurityLevel rSec, SecurityLevel wSec) : base(dev, 30, adr, rSec, wSec)
        {
        }

        protected override double Read()
        {
            return Device.GarvizaCom.F30(Device.Address, (byte)Index);
        }
    }

    /// <summary>
    /// The zero offset of a pressure channel: coefficient adr, set and reset by the F95 commands
    /// first and second.
    /// </summary>
    public class FZero : F30Double
    {
        public FZero()
        {
        }

        public FZero(Device dev, int adr, int first, int second, bool firstIsOne, SecurityLevel rSec, SecurityLevel wSec)
            : base(dev, adr, rSec, wSec)
        {
            First = first;
            Second = second;
            FirstIsOne = firstIsOne;
        }

        public int First { get; set; }
        public int Second { get; set; }
        public bool FirstIsOne { get; set; }
    }

    /// <summary>A byte of a block (F100, or F106 for switch modules).</summary>
    public class FByte : ProtocolField
    {
        public FByte()
        {
        }

        public FByte(Device dev, byte[] buf, int block, int byteNr, SecurityLevel rSec, SecurityLevel wSec)
            : this(100, dev, buf, block, byteNr, rSec, wSec)
        {
        }

        public FByte(int function, Device dev, byte[] buf, int block, int byteNr, SecurityLevel rSec, SecurityLevel wSec)
            : base(dev, function, block, rSec, wSec)
        {
            Value = buf[byteNr];
            IsRead = true;
        }
    }

    /// <summary>One bit of a block byte.</summary>
    public class F100Boolean : ProtocolField
    {
        public F100Boolean()
        {
        }

        public F100Boolean(Device dev, byte[] buf, int block, int byteNr, int bitNr, SecurityLevel rSec, SecurityLevel wSec)
            : base(dev, 100, block, rSec, wSec)
        {
            Value = (buf[byteNr] >> bitNr) & 1;
            IsRead = true;
        }
    }

    /// <summary>The high or low nibble of a block byte.</summary>
    public class F100Nibble : ProtocolField
    {
        public F100Nibble()
        {
        }

        public F100Nibble(Device dev, byte value, int block, int byteNr, bool highNibble, SecurityLevel rSec, SecurityLevel wSec)
            : base(dev, 100, block, rSec, wSec)
        {
            Value = highNibble ? value >> 4 : value & 0x0F;
            IsRead = true;
        }
    }

    /// <summary>The masked bits of a block byte, shifted down to bit 0.</summary>
    public class F100MaskedByte : ProtocolField
    {
        public F100MaskedByte()
        {
        }

        public F100MaskedByte(Device dev, byte[] buf, int block, int byteNr, int mask, SecurityLevel rSec, SecurityLevel wSec)
            : base(dev, 100, block, rSec, wSec)
        {
            var value = buf[byteNr] & mask;
            for (; mask != 0 && (mask & 1) == 0; mask >>= 1)
            {
                value >>= 1;
            }
            Value = value;
            IsRead = true;
        }
    }

    /// <summary>Two block bytes, high byte first.</summary>
    public class FuInt16 : ProtocolField
    {
        public FuInt16()
        {
        }

        public FuInt16(Device dev, byte[] buf, int block, int hiByte, int loByte, SecurityLevel rSec, SecurityLevel wSec)
            : base(dev, 100, block, rSec, wSec)
        {
            Value = (buf[hiByte] << 8) | buf[loByte];
            IsRead = true;
        }
    }

    /// <summary>Four block bytes, b0 highest.</summary>
    public class FuInt32 : ProtocolField
    {
        public FuInt32()
        {
        }

        public FuInt32(int function, Device dev, byte[] buf, int block, int b0, int b1, int b2, int b3, SecurityLevel rSec, SecurityLevel wSec)
            : base(dev, function, block, rSec, wSec)
        {
            Value = ((uint)buf[b0] << 24) | ((uint)buf[b1] << 16) | ((uint)buf[b2] << 8) | buf[b3];
            IsRead = true;
        }
    }

    /// <summary>
    /// Text of the block bytes from..to as the display shows it: fill bytes and characters the
    /// display cannot show are left out.
    /// </summary>
    public class F100String : ProtocolField
    {
        public F100String()
        {
        }

        public F100String(Device dev, byte[] buf, int block, int from, int to, int fill, List<char> validChars, SecurityLevel rSec, SecurityLevel wSec)
            : base(dev, 100, block, rSec, wSec)
        {
            Text = new string(buf.Skip(from).Take(to - from + 1).Where(b => b != fill)
                .Select(b => (char)b).Where(validChars.Contains).ToArray());
            IsRead = true;
        }

        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>Single configuration bytes (F32/F33): a bit, a nibble, masked bits.</summary>
    public class F32Boolean : F100Boolean
    {
    }

    public class F32Nibble : F100Nibble
    {
    }

    public class F32MaskedByte : F100MaskedByte
    {
    }

    /// <summary>The fields of the same name of several devices (Types.Devices); reads the first.</summary>
    public class ProtocolFieldCollection : ProtocolField
    {
        public List<ProtocolField> ProtocolFields { get; } = new List<ProtocolField>();

        public void addVar(ProtocolField field)
        {
            ProtocolFields.Add(field);
        }

        public void removeVar(ProtocolField field)
        {
            ProtocolFields.Remove(field);
        }

        public override double ToDouble()
        {
            return ProtocolFields[0].ToDouble();
        }

        public override string ToString()
        {
            return ProtocolFields[0].ToString();
        }
    }
}
