// Stand-in for the surface viewer's type library (namespace mountainsLib). The viewer is a host
// program that this machine lacks, so this plain library keeps only what MMapControl calls: a
// factory of studiables (surfaces, profiles, multi-layer and series documents) that hold their
// points, mask, axes, comment, layers and series members, and save them to a file that the
// viewer stand-in (AxMountainX.cs) opens again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mountainsLib
{
    public enum AxisType
    {
        atAxisX = 0,
        atAxisY = 1,
        atAxisZ = 2,
        atAxisSeries = 3
    }

    public enum FileFormat
    {
        mfMountains = 0
    }

    public enum MultiLayerOpeningMode
    {
        delNewDocument = 0
    }

    public enum DSStudiableType
    {
        MTX_ALTI = 0,
        MTX_ALTI_ND = 1,
        MTX_INTENS = 2,
        MTX_SERIE = 3,
        MTX_ALTI_1D = 4
    }

    public enum Language
    {
        affEnglish = 0,
        affGerman = 1,
        affFrench = 2
    }

    public interface IMatrixLine
    {
        void Set(int iX, double dValue);
    }

    public interface IMatrixMaskLine
    {
        void Set(int iX, byte byValue);
    }

    public interface IMatrixMask
    {
        void Lock();
        void Unlock();
        IMatrixMaskLine GetLine(int iY);
    }

    public interface IMatrixStudiable
    {
        int XSize { get; }
        int YSize { get; }
        string comment { get; set; }
        IMatrixMask CreateMask();
        IMatrixLine GetLine(int iY);
        void set_AxisSpacingInBaseUnit(AxisType Axis, double dValue);
        void set_AxisOffsetInBaseUnit(AxisType Axis, double dValue);
        string get_AxisName(AxisType Axis);
        void set_AxisName(AxisType Axis, string stName);
        void set_Layer(int iIndex, IMatrixStudiable Layer);
        void set_Studiable(int iIndex, IMatrixStudiable Member);
        void Lock();
        void Unlock();
        void save(string stFileName, FileFormat Format);
    }

    public interface IStudiableFactory
    {
        IMatrixStudiable CreateSurface(int iSizeX, int iSizeY);
        IMatrixStudiable CreateProfile(int iSizeX);
        object CreateMatrixStudiable(DSStudiableType Type, int iSizeX, int iSizeY, int iSizeZ, int iSizeW);
    }

    public class CoStudiableFactoryClass : IStudiableFactory
    {
        public IMatrixStudiable CreateSurface(int iSizeX, int iSizeY)
        {
            return new Studiable(DSStudiableType.MTX_ALTI, iSizeX, iSizeY);
        }

        public IMatrixStudiable CreateProfile(int iSizeX)
        {
            return new Studiable(DSStudiableType.MTX_ALTI_1D, iSizeX, 1);
        }

        /// <summary>
        /// The last two sizes (series length, layer count) are taken from the members that the
        /// caller sets later.
        /// </summary>
        public object CreateMatrixStudiable(DSStudiableType Type, int iSizeX, int iSizeY, int iSizeZ, int iSizeW)
        {
            return new Studiable(Type, iSizeX, iSizeY);
        }
    }

    /// <summary>
    /// One document or one of its layers or series members.
    /// </summary>
    public class Studiable : IMatrixStudiable, IMatrixMask
    {
        public const byte MaskValid = 9;

        private class Line : IMatrixLine, IMatrixMaskLine
        {
            private readonly Studiable m_Owner;
            private readonly int m_iStart;

            public Line(Studiable Owner, int iY)
            {
                m_Owner = Owner;
                m_iStart = iY * Owner.XSize;
            }

            public void Set(int iX, double dValue)
            {
                m_Owner.Points[m_iStart + iX] = dValue;
            }

            public void Set(int iX, byte byValue)
            {
                m_Owner.Mask[m_iStart + iX] = byValue;
            }
        }

        public DSStudiableType Kind { get; private set; }
        public int XSize { get; private set; }
        public int YSize { get; private set; }
        public string comment { get; set; }
        public double[] Points { get; private set; }
        public byte[] Mask { get; private set; }
        public SortedDictionary<int, Studiable> Layers { get; private set; }
        public SortedDictionary<int, Studiable> Series { get; private set; }
        private readonly double[] m_arrSpacing = new double[4];
        private readonly double[] m_arrOffset = new double[4];
        private readonly string[] m_arrAxisName = { "X", "Y", "Z", "Series" };
        private int m_iLocks;

        public Studiable(DSStudiableType Kind, int iSizeX, int iSizeY)
        {
            this.Kind = Kind;
            XSize = iSizeX;
            YSize = iSizeY;
            comment = "";
            Points = new double[iSizeX * iSizeY];
            Layers = new SortedDictionary<int, Studiable>();
            Series = new SortedDictionary<int, Studiable>();
        }

        public IMatrixMask CreateMask()
        {
            Mask = new byte[Points.Length];
            return this;
        }

        public IMatrixLine GetLine(int iY)
        {
            return new Line(this, iY);
        }

        IMatrixMaskLine IMatrixMask.GetLine(int iY)
        {
            return new Line(this, iY);
        }

        public void set_AxisSpacingInBaseUnit(AxisType Axis, double dValue)
        {
            m_arrSpacing[(int)Axis] = dValue;
        }

        public void set_AxisOffsetInBaseUnit(AxisType Axis, double dValue)
        {
            m_arrOffset[(int)Axis] = dValue;
        }

        public string get_AxisName(AxisType Axis)
        {
            return m_arrAxisName[(int)Axis];
        }

        public void set_AxisName(AxisType Axis, string stName)
        {
            m_arrAxisName[(int)Axis] = stName;
        }

        public void set_Layer(int iIndex, IMatrixStudiable Layer)
        {
            Layers[iIndex] = (Studiable)Layer;
        }

        public void set_Studiable(int iIndex, IMatrixStudiable Member)
        {
            Series[iIndex] = (Studiable)Member;
        }

        public void Lock()
        {
            m_iLocks++;
        }

        public void Unlock()
        {
            m_iLocks--;
        }

        public void save(string stFileName, FileFormat Format)
        {
            using (BinaryWriter Writer = new BinaryWriter(File.Create(stFileName)))
            {
                Writer.Write("MountainsStandIn");
                Write(Writer);
            }
        }

        public static Studiable Load(string stFileName)
        {
            using (BinaryReader Reader = new BinaryReader(File.OpenRead(stFileName)))
            {
                if (Reader.ReadString() != "MountainsStandIn")
                {
                    throw new InvalidDataException(stFileName + " is no document of the viewer stand-in.");
                }
                return Read(Reader);
            }
        }

        /// <summary>
        /// The studiables whose points are measured values: the series members, else the first
        /// layer, else the document itself.
        /// </summary>
        public IEnumerable<Studiable> Measured()
        {
            if (Series.Count > 0)
            {
                return Series.Values;
            }
            if (Layers.Count > 0)
            {
                return new[] { Layers.Values.First() };
            }
            return new[] { this };
        }

        /// <summary>
        /// Points that the mask marks valid (mask value 9); without a mask every point is valid.
        /// </summary>
        public IEnumerable<double> ValidPoints()
        {
            return Points.Where((v, i) => Mask == null || Mask[i] == MaskValid);
        }

        private void Write(BinaryWriter Writer)
        {
            Writer.Write((int)Kind);
            Writer.Write(XSize);
            Writer.Write(YSize);
            Writer.Write(comment ?? "");
            for (int i = 0; i < 4; i++)
            {
                Writer.Write(m_arrSpacing[i]);
                Writer.Write(m_arrOffset[i]);
                Writer.Write(m_arrAxisName[i]);
            }
            foreach (double dValue in Points)
            {
                Writer.Write(dValue);
            }
            Writer.Write(Mask != null);
            if (Mask != null)
            {
                Writer.Write(Mask);
            }
            foreach (SortedDictionary<int, Studiable> Members in new[] { Layers, Series })
            {
                Writer.Write(Members.Count);
                foreach (KeyValuePair<int, Studiable> Member in Members)
                {
                    Writer.Write(Member.Key);
                    Member.Value.Write(Writer);
                }
            }
        }

        private static Studiable Read(BinaryReader Reader)
        {
            Studiable Doc = new Studiable((DSStudiableType)Reader.ReadInt32(), Reader.ReadInt32(), Reader.ReadInt32());
            Doc.comment = Reader.ReadString();
            for (int i = 0; i < 4; i++)
            {
                Doc.m_arrSpacing[i] = Reader.ReadDouble();
                Doc.m_arrOffset[i] = Reader.ReadDouble();
                Doc.m_arrAxisName[i] = Reader.ReadString();
            }
            for (int i = 0; i < Doc.Points.Length; i++)
            {
                Doc.Points[i] = Reader.ReadDouble();
            }
            if (Reader.ReadBoolean())
            {
                Doc.Mask = Reader.ReadBytes(Doc.Points.Length);
            }
            foreach (SortedDictionary<int, Studiable> Members in new[] { Doc.Layers, Doc.Series })
            {
                int iCount = Reader.ReadInt32();
                for (int i = 0; i < iCount; i++)
                {
                    int iIndex = Reader.ReadInt32();
                    Members[iIndex] = Read(Reader);
                }
            }
            return Doc;
        }
    }
}
