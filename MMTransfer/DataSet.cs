/*
 * Holds one acquired measurement, either a height map or a set of profiles, along with its axis
 * spacing and offset values, its intensity bytes and one timestamp per line. ResetData returns
 * every field to its empty state. The constructor calls it, and so does the start of Assign.
 * Assign replaces the whole content with a deep copy of another instance, so afterwards the two
 * share no arrays. The Valid and Initialized flags are plain fields; here only ResetData and
 * Assign write them.
 */
using System;


namespace MMTransfer
{
    public class DataSet
    {
        public bool DataValid;
        public bool IntensityValid;
        public bool ProfileDataValid;

        public uint SensorSerialNumber;
        public int TimeStampCurrentIndex;
        /// <summary>
        /// One timestamp per acquired line or profile. MMapControl divides element 0, and element
        /// iY for each series profile, by 1,000,000 for its comments, so this array must be
        /// non-null and non-empty before any Add method runs.
        /// </summary>
        public double[] arrTimeStamp;
        public double ExposureTimeMS;

        public double XResolutionMM;
        public double YResolutionMM;
        public double ZResolutionMM;
        /// <summary>
        /// ZResolutionIntensity is the only scale that ResetData sets to 1.0 rather than 0.
        /// </summary>
        public double ZResolutionIntensity;
        public double XOffsetMM;
        public double YOffsetMM;
        public double ZOffsetMM;

        public int DataWidth;
        public int DataHeight;
        public bool ProfileHasEquidistantX;
        public bool ProfileDataInitialized;
        public int ProfileCurrentIndex;

        /// <summary>
        /// Row-major samples: element iy*DataWidth+ix is column ix of row iy. Int16.MinValue marks
        /// a point with no valid height. arrIntensity uses the same indexing.
        /// </summary>
        public Int16[] arrSurface;
        public byte[] arrIntensity;

        public Int16[] arrProfileX;
        /// <summary>
        /// arrProfileZ holds DataWidth samples per profile, with the profiles stored back to back.
        /// The same Int16.MinValue rule applies.
        /// </summary>
        public Int16[] arrProfileZ;

        public DataSet()
        {
            ResetData();
        }

        public void ResetData()
        {
            DataValid = false;
            IntensityValid = false;
            ProfileDataValid = false;

            SensorSerialNumber = 0;
            TimeStampCurrentIndex = 0;
            arrTimeStamp = null;
            ExposureTimeMS = 0;

            XResolutionMM = 0;
            YResolutionMM = 0;
            ZResolutionMM = 0;
            XOffsetMM = 0;
            YOffsetMM = 0;
            ZOffsetMM = 0;
            ZResolutionIntensity = 1.0;

            DataWidth = 0;
            DataHeight = 0;
            // Equidistant X is the default state; ResetData sets it to true, not false.
            ProfileHasEquidistantX = true;
            ProfileDataInitialized = false;
            ProfileCurrentIndex = 0;

            arrSurface = null;
            arrIntensity = null;
            arrProfileX = null;
            arrProfileZ = null;
        }

        public bool Assign(DataSet CopyFrom)
        {
            try
            {
                // Clearing first means any array that is null in CopyFrom ends up null here
                // instead of keeping this instance's old contents.
                ResetData();

                DataValid = CopyFrom.DataValid;
                IntensityValid = CopyFrom.IntensityValid;
                ProfileDataValid = CopyFrom.ProfileDataValid;

                SensorSerialNumber = CopyFrom.SensorSerialNumber;
                TimeStampCurrentIndex = CopyFrom.TimeStampCurrentIndex;
                if (CopyFrom.arrTimeStamp != null)
                {
                    // Each array is copied element by element into a new array, so later changes
                    // to either instance's arrays do not reach the other.
                    arrTimeStamp = new double[CopyFrom.arrTimeStamp.Length];
                    for (int i = 0; i < CopyFrom.arrTimeStamp.Length; i++)
                    {
                        arrTimeStamp[i] = CopyFrom.arrTimeStamp[i];
                    }
                }
                ExposureTimeMS = CopyFrom.ExposureTimeMS;

                XResolutionMM = CopyFrom.XResolutionMM;
                YResolutionMM = CopyFrom.YResolutionMM;
                ZResolutionMM = CopyFrom.ZResolutionMM;
                XOffsetMM = CopyFrom.XOffsetMM;
                YOffsetMM = CopyFrom.YOffsetMM;
                ZOffsetMM = CopyFrom.ZOffsetMM;
                ZResolutionIntensity = CopyFrom.ZResolutionIntensity;

                DataWidth = CopyFrom.DataWidth;
                DataHeight = CopyFrom.DataHeight;
                ProfileHasEquidistantX = CopyFrom.ProfileHasEquidistantX;
                ProfileDataInitialized = CopyFrom.ProfileDataInitialized;
                ProfileCurrentIndex = CopyFrom.ProfileCurrentIndex;

                if (CopyFrom.arrSurface != null)
                {
                    arrSurface = new Int16[CopyFrom.arrSurface.Length];
                    for (int i = 0; i < CopyFrom.arrSurface.Length; i++)
                    {
                        arrSurface[i] = CopyFrom.arrSurface[i];
                    }
                }

                if (CopyFrom.arrIntensity != null)
                {
                    arrIntensity = new byte[CopyFrom.arrIntensity.Length];
                    for (int i = 0; i < CopyFrom.arrIntensity.Length; i++)
                    {
                        arrIntensity[i] = CopyFrom.arrIntensity[i];
                    }
                }

                if (CopyFrom.arrProfileX != null)
                {
                    arrProfileX = new Int16[CopyFrom.arrProfileX.Length];
                    for (int i = 0; i < CopyFrom.arrProfileX.Length; i++)
                    {
                        arrProfileX[i] = CopyFrom.arrProfileX[i];
                    }
                }

                if (CopyFrom.arrProfileZ != null)
                {
                    arrProfileZ = new Int16[CopyFrom.arrProfileZ.Length];
                    for (int i = 0; i < CopyFrom.arrProfileZ.Length; i++)
                    {
                        arrProfileZ[i] = CopyFrom.arrProfileZ[i];
                    }
                }

                return true;
            }
            catch
            {
                // Any exception, for example from a null CopyFrom, leaves this instance fully
                // reset rather than half-copied, and false is returned.
                ResetData();
                return false;
            }
        }

    }
}
