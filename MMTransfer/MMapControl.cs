/*
 * Hosts the viewer control MountainsControl and pushes DataSet measurements into it as new
 * documents. Each Add method works the same way. It builds a studiable object through the library
 * factory and sets its axis spacing and offset from the DataSet. It then locks the object and
 * copies the Int16 samples row by row, writing a mask byte for each point. Finally it unlocks the
 * object, saves it to a temporary file in the library format, loads that file into the control and
 * deletes the file. Events flow back out through the static TitleChanged event and the
 * UnsavedDocument property. Every application idle cycle also drives the control's DoIdle.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using mountainsLib;

namespace MMTransfer
{
    public partial class MMapControl : UserControl
    {
        /// <summary>
        /// Event data for TitleChanged. The internal constructor and setter mean only code in this
        /// assembly creates or changes it.
        /// </summary>
        public class StrEventArgs : EventArgs
        {
            internal StrEventArgs(string title) { Title = title; }
            public string Title { get; internal set; }
        }

        /// <summary>
        /// Mask byte written for each point whose sample is above Int16.MinValue.
        /// MASK_NOT_SELECTED_INVALID is written for all other points, and those points also get a
        /// stored value of 0.
        /// </summary>
        private const byte MASK_SELECTED_VALID = 9;
        private const byte MASK_NOT_SELECTED_INVALID = 22;

        #region Constructor / Destructor

        /// <summary>
        /// Initializes a new MMapControl
        /// </summary>
        public MMapControl()
        {
            InitializeComponent();

            // MountainsControl is assigned inside InitializeComponent, so this line must stay
            // after that call.
            MountainsControl.Preferences.Language.CurrentLanguage = Language.affEnglish;
            // Application.Idle is a static event, so this subscription keeps the control reachable
            // until Dispose removes it.
            Application.Idle += OnIdle;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.Idle -= OnIdle;
            }

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Constructor / Destructor

        #region Properties

        /// <summary>
        /// Mirrors the modified flag the control last reported. Only
        /// MountainsControl_OnDocumentModified sets it, and it starts as false.
        /// </summary>
        public bool UnsavedDocument { get; private set; }

        /// <summary>
        /// With bRegister true the delegate is added to the hosted control's PreviewKeyDown event,
        /// and with false an equal delegate is removed. Nothing happens while the control is null.
        /// </summary>
        public void RegisterKeyPreviewDown(bool bRegister, PreviewKeyDownEventHandler Delagate)
        {
            if (MountainsControl != null)
            {
                if (bRegister)
                {
                    MountainsControl.PreviewKeyDown += Delagate;
                }
                else
                {
                    MountainsControl.PreviewKeyDown -= Delagate;
                }
            }
        }

        public bool MountainsControl_GetVersionString(out string stVersion)
        {
            stVersion = "";
            bool bRet = true;

            try
            {
                if (MountainsControl != null)
                {
                    stVersion = MountainsControl.MajorVersion + "." +
                                MountainsControl.MinorVersion + "." +
                                MountainsControl.RevisionNumber + "." +
                                MountainsControl.BuildNumber;
                }
            }
            catch (Exception e)
            {
                bRet = false;
                stVersion = e.Message;
            }

            return bRet;
        }

        #endregion Properties

        #region Public functions

        #region Events

        /// <summary>
        /// Because this event is static, a subscriber receives title changes from every MMapControl
        /// instance and can tell them apart only by sender.
        /// </summary>
        public static event EventHandler<StrEventArgs> TitleChanged;

        #endregion Events

        public static bool IsMMapInstalled
        {
            get
            {
                // Checks only that the viewer's COM class is registered under
                // HKEY_CLASSES_ROOT\CLSID; a missing CLSID key would throw rather than return
                // false. The keys are disposed, so their native handles are closed at once.
                using (Microsoft.Win32.RegistryKey BaseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Default))
                using (Microsoft.Win32.RegistryKey ClsidKey = BaseKey.OpenSubKey(@"CLSID"))
                using (Microsoft.Win32.RegistryKey ClassKey = ClsidKey.OpenSubKey(@"{B55C9B36-8A0F-463A-B367-9926963F08F7}"))
                {
                    if (ClassKey != null)
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Fill Map with Surface Data from a DataSet object
        /// </summary>
        /// <param name="Data">The dataset object</param>
        /// <returns>success (true) or fail (false)</returns>
        public bool AddSurface(DataSet Data)
        {
            // Preconditions: arrSurface has at least DataWidth*DataHeight entries and arrTimeStamp
            // is non-empty. Otherwise an exception leaves this method.
            int iSizeX = Data.DataWidth;
            int iSizeY = Data.DataHeight;
            IStudiableFactory factory = new CoStudiableFactoryClass();
            IMatrixStudiable mtx = factory.CreateSurface(iSizeX, iSizeY);
            IMatrixMask mask = mtx.CreateMask();
            // The comment text is the first timestamp divided by 1,000,000.
            mtx.comment = "TimeStamp: " + (Data.arrTimeStamp[0] / 1000000.0);
            mtx.set_AxisSpacingInBaseUnit(AxisType.atAxisX, Data.XResolutionMM);
            mtx.set_AxisSpacingInBaseUnit(AxisType.atAxisY, Data.YResolutionMM);
            mtx.set_AxisSpacingInBaseUnit(AxisType.atAxisZ, Data.ZResolutionMM);
            mtx.set_AxisOffsetInBaseUnit(AxisType.atAxisX, Data.XOffsetMM);
            mtx.set_AxisOffsetInBaseUnit(AxisType.atAxisY, Data.YOffsetMM);
            mtx.set_AxisOffsetInBaseUnit(AxisType.atAxisZ, Data.ZOffsetMM);
            // Samples are written only between Lock and Unlock on both the matrix and its mask.
            // The file is saved after both are unlocked.
            mtx.Lock();
            mask.Lock();
            for (int iy = 0; iy < mtx.YSize; iy++)
            {
                IMatrixLine line = mtx.GetLine(iy);
                IMatrixMaskLine lineMask = mask.GetLine(iy);
                // Start of row iy in the row-major array. For example, with width 4 row 2 starts
                // at index 8, so column 1 is index 9.
                int maskindex = iy * mtx.XSize;
                for (int ix = 0; ix < mtx.XSize; ix++)
                {
                    // Int16.MinValue marks a missing point: it is stored as 0 and masked invalid.
                    // Every other value is stored unchanged and masked valid.
                    if (Data.arrSurface[maskindex] > Int16.MinValue)
                    {
                        line.Set(ix, Data.arrSurface[maskindex]);
                        lineMask.Set(ix, MASK_SELECTED_VALID);
                    }
                    else
                    {
                        line.Set(ix, 0);
                        lineMask.Set(ix, MASK_NOT_SELECTED_INVALID);
                    }
                    maskindex++;
                }
            }
            mtx.Unlock();
            mask.Unlock();
            // GetTempFileName creates an empty, uniquely named file. save writes over it, and
            // LoadStudiable reads it into a new document before the finally block deletes it. Here
            // a failed delete throws out of the method.
            string sFileName = System.IO.Path.GetTempFileName();
            try
            {
                mtx.save(sFileName, FileFormat.mfMountains);
                MountainsControl.LoadStudiable(sFileName, FileFormat.mfMountains, MultiLayerOpeningMode.delNewDocument);
            }
            finally
            {
                System.IO.File.Delete(sFileName);
            }

            return true;
        }

        /// <summary>
        /// Fill Map with Surface Data from a DataSet object
        /// </summary>
        /// <param name="Data">The dataset object</param>
        /// <returns>success (true) or fail (false)</returns>
        public bool AddSurfaceWithIntensity(DataSet Data)
        {
            // Builds the four-layer matrix, then loads it through the same temporary-file route as
            // AddSurface. Unlike there, a failure to delete the file is ignored.
            IMatrixStudiable studiable = CreateImatrixFromHeightmapWithTexture(Data);

            string sFileName = System.IO.Path.GetTempFileName();
            try
            {
                studiable.save(sFileName, FileFormat.mfMountains);

                MountainsControl.LoadStudiable(sFileName, FileFormat.mfMountains, MultiLayerOpeningMode.delNewDocument);
            }
            finally
            {
                try
                {
                    System.IO.File.Delete(sFileName);
                }
                catch
                {
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a container matrix of DataWidth by DataHeight. Layer 0 holds heights with their
        /// mask, and layers 1 to 3 each hold a copy of the intensity bytes. Axis spacing and offset
        /// are set on the container, not on the layers. It needs arrSurface and arrIntensity with
        /// at least DataWidth*DataHeight entries each, and a non-empty arrTimeStamp.
        /// </summary>
        private IMatrixStudiable CreateImatrixFromHeightmapWithTexture(DataSet Data)
        {
            int iSizeX = Data.DataWidth;
            int iSizeY = Data.DataHeight;
            CoStudiableFactoryClass factory = new CoStudiableFactoryClass();
            IMatrixStudiable mtx = (IMatrixStudiable)factory.CreateMatrixStudiable(DSStudiableType.MTX_ALTI_ND, iSizeX, iSizeY, 1, 1);
            // The container is locked first and unlocked last, so it stays locked while its layers
            // are attached and filled.
            mtx.Lock();
            mtx.comment = "TimeStamp: " + (Data.arrTimeStamp[0] / 1000000.0);
            IMatrixStudiable alti = (IMatrixStudiable)factory.CreateMatrixStudiable(DSStudiableType.MTX_ALTI, iSizeX, iSizeY, 1, 1);
            IMatrixMask mask = alti.CreateMask();

            // 1. Layer = Alti
            // 2. Layer = Intensity
            // 3. Layer = Unused
            // 4. Layer = Unused
            IMatrixStudiable intens = (IMatrixStudiable)factory.CreateMatrixStudiable(DSStudiableType.MTX_INTENS, iSizeX, iSizeY, 1, 1);
            IMatrixStudiable unused2 = (IMatrixStudiable)factory.CreateMatrixStudiable(DSStudiableType.MTX_INTENS, iSizeX, iSizeY, 1, 1);
            IMatrixStudiable unused3 = (IMatrixStudiable)factory.CreateMatrixStudiable(DSStudiableType.MTX_INTENS, iSizeX, iSizeY, 1, 1);
            mtx.set_Layer(0, alti);
            mtx.set_Layer(1, intens);
            mtx.set_Layer(2, unused2);
            mtx.set_Layer(3, unused3);
            
            alti.Lock();
            mtx.set_AxisSpacingInBaseUnit(AxisType.atAxisX, Data.XResolutionMM);
            mtx.set_AxisSpacingInBaseUnit(AxisType.atAxisY, Data.YResolutionMM);
            mtx.set_AxisSpacingInBaseUnit(AxisType.atAxisZ, Data.ZResolutionMM);
            mtx.set_AxisOffsetInBaseUnit(AxisType.atAxisX, Data.XOffsetMM);
            mtx.set_AxisOffsetInBaseUnit(AxisType.atAxisY, Data.YOffsetMM);
            mtx.set_AxisOffsetInBaseUnit(AxisType.atAxisZ, Data.ZOffsetMM);
            mask.Lock();
            intens.Lock();
            unused2.Lock();
            unused3.Lock();

            // Rows are counted on the container, whose size matches each layer's because all were
            // created with the same width and height.
            for (int iy = 0; iy < mtx.YSize; iy++)
            {
                IMatrixLine line = alti.GetLine(iy);
                IMatrixMaskLine lineMask = mask.GetLine(iy);
                IMatrixLine lineIntens = intens.GetLine(iy);
                IMatrixLine lineUnused2 = unused2.GetLine(iy);
                IMatrixLine lineUnused3 = unused3.GetLine(iy);

                int maskindex = iy * mtx.XSize;
                for (int ix = 0; ix < mtx.XSize; ix++)
                {
                    // Intensity follows the height mask. A point with a missing height gets
                    // intensity 0 in all three intensity layers, whatever arrIntensity holds
                    // there.
                    if (Data.arrSurface[maskindex] > Int16.MinValue)
                    {
                        line.Set(ix, Data.arrSurface[maskindex]);
                        lineMask.Set(ix, MASK_SELECTED_VALID);
                        lineIntens.Set(ix, Data.arrIntensity[maskindex]);
                        lineUnused2.Set(ix, Data.arrIntensity[maskindex]);
                        lineUnused3.Set(ix, Data.arrIntensity[maskindex]);
                    }
                    else
                    {
                        line.Set(ix, 0);
                        lineMask.Set(ix, MASK_NOT_SELECTED_INVALID);
                        lineIntens.Set(ix, 0);
                        lineUnused2.Set(ix, 0);
                        lineUnused3.Set(ix, 0);
                    }
                    maskindex++;
                }
            }
            alti.Unlock();
            intens.Unlock();
            unused2.Unlock();
            unused3.Unlock();
            mask.Unlock();
            mtx.Unlock();

            return mtx;
        }

        /// <summary>
        /// Fill Map with Profile Data from a DataSet object
        /// </summary>
        /// <param name="Data">The dataset object</param>
        /// <returns>success (true) or fail (false)</returns>
        public bool AddEquidistantProfile(DataSet Data)
        {
            // The profile has DataWidth points, read from the first DataWidth entries of
            // arrProfileZ. Only X and Z spacing and offset are set, because the profile is a
            // single line.
            int iSizeX = Data.DataWidth;
            IStudiableFactory factory = new CoStudiableFactoryClass();
            IMatrixStudiable sld = factory.CreateProfile(iSizeX);
            IMatrixMask mask = sld.CreateMask();
            sld.comment = "TimeStamp: " + (Data.arrTimeStamp[0] / 1000000.0);
            sld.set_AxisSpacingInBaseUnit(AxisType.atAxisX, Data.XResolutionMM);
            sld.set_AxisSpacingInBaseUnit(AxisType.atAxisZ, Data.ZResolutionMM);
            sld.set_AxisOffsetInBaseUnit(AxisType.atAxisX, Data.XOffsetMM);
            sld.set_AxisOffsetInBaseUnit(AxisType.atAxisZ, Data.ZOffsetMM);
            sld.Lock();
            mask.Lock();
            IMatrixLine line = sld.GetLine(0);
            IMatrixMaskLine lineMask = mask.GetLine(0);

            for (int ix = 0; ix < sld.XSize; ix++)
            {
                // Same rule as for surfaces: Int16.MinValue is stored as 0 and masked invalid.
                if (Data.arrProfileZ[ix] > Int16.MinValue)
                {
                    line.Set(ix, Data.arrProfileZ[ix]);
                    lineMask.Set(ix, MASK_SELECTED_VALID);
                }
                else
                {
                    line.Set(ix, 0);
                    lineMask.Set(ix, MASK_NOT_SELECTED_INVALID);
                }
            }
            
            sld.Unlock();
            mask.Unlock();
            string sFileName = System.IO.Path.GetTempFileName();
            try
            {
                sld.save(sFileName, FileFormat.mfMountains);
                MountainsControl.LoadStudiable(sFileName, FileFormat.mfMountains, MultiLayerOpeningMode.delNewDocument);
            }
            finally
            {
                System.IO.File.Delete(sFileName);
            }

            return true;
        }

        /// <summary>
        /// Builds a series of DataHeight profiles, each DataWidth points long. Profile iY reads
        /// arrProfileZ starting at iY*DataWidth, so with width 100 profile 2 uses indices 200 to
        /// 299. Each profile's comment uses arrTimeStamp[iY], so that array needs DataHeight
        /// entries.
        /// </summary>
        public bool AddEquidistantProfileSeries(DataSet Data)
        {
            int iSizeX = Data.DataWidth;
            int iSizeY = Data.DataHeight;
            IStudiableFactory factory = new CoStudiableFactoryClass();
            IMatrixStudiable series = (IMatrixStudiable)factory.CreateMatrixStudiable(DSStudiableType.MTX_SERIE, iSizeX, 1, iSizeY, 1); // e.g. generate a [21.0 mm x 1(Y) x 15Profiles(Y)] studiable
            series.set_AxisSpacingInBaseUnit(AxisType.atAxisX, Data.XResolutionMM);
            series.set_AxisSpacingInBaseUnit(AxisType.atAxisZ, Data.ZResolutionMM);
            series.set_AxisOffsetInBaseUnit(AxisType.atAxisX, Data.XOffsetMM);
            series.set_AxisOffsetInBaseUnit(AxisType.atAxisZ, Data.ZOffsetMM);
            series.comment = "TimeStamp: " + (Data.arrTimeStamp[0] / 1000000.0);
            string stAxisName = series.get_AxisName(AxisType.atAxisSeries);
            stAxisName = "seconds";
            series.set_AxisName(AxisType.atAxisSeries, stAxisName);
            stAxisName = series.get_AxisName(AxisType.atAxisSeries);
            series.Lock();
            for (int iY = 0; iY < iSizeY; iY++)
            {
                // Each profile is built with its own mask and filled while locked. It is unlocked
                // before set_Studiable stores it at index iY of the still-locked series. It gets
                // the same X and Z spacing and offset as the series.
                IMatrixStudiable sld = factory.CreateMatrixStudiable(DSStudiableType.MTX_ALTI_1D, iSizeX, 1, 1, 1) as IMatrixStudiable;
                sld.comment = "TimeStamp: " + (Data.arrTimeStamp[iY] / 1000000.0);
                IMatrixMask mask = sld.CreateMask();
                sld.set_AxisSpacingInBaseUnit(AxisType.atAxisX, Data.XResolutionMM);
                sld.set_AxisSpacingInBaseUnit(AxisType.atAxisZ, Data.ZResolutionMM);
                sld.set_AxisOffsetInBaseUnit(AxisType.atAxisX, Data.XOffsetMM);
                sld.set_AxisOffsetInBaseUnit(AxisType.atAxisZ, Data.ZOffsetMM);
                sld.Lock();
                mask.Lock();
                IMatrixLine line = sld.GetLine(0);
                IMatrixMaskLine lineMask = mask.GetLine(0);

                int iIndex = iY * iSizeX;
                for (int ix = 0; ix < iSizeX; ix++)
                {
                    if (Data.arrProfileZ[iIndex + ix] > Int16.MinValue)
                    {
                        line.Set(ix, Data.arrProfileZ[iIndex + ix]);
                        lineMask.Set(ix, MASK_SELECTED_VALID);
                    }
                    else
                    {
                        line.Set(ix, 0);
                        lineMask.Set(ix, MASK_NOT_SELECTED_INVALID);
                    }
                }
                sld.Unlock();
                mask.Unlock();
                series.set_Studiable(iY, sld);
            }
            series.Unlock();
            // The series is unlocked before saving. Loading then follows the same temporary-file
            // route as the other Add methods, and here a failed delete throws.
            string sFileName = System.IO.Path.GetTempFileName();
            try
            {
                series.save(sFileName, FileFormat.mfMountains);
                MountainsControl.LoadStudiable(sFileName, FileFormat.mfMountains, MultiLayerOpeningMode.delNewDocument);
            }
            finally
            {
                System.IO.File.Delete(sFileName);
            }

            return true;
        }

        /// <summary>
        /// Create and show a new empty map
        /// </summary>
        /// <param name="ShowDlgIfModified">true = show a dialogbox to save the current map if it is modified</param>
        public void NewDocument(bool ShowDlgIfModified)
        {
            // ShowDlgIfModified is passed straight to NewDocumentEx; the control decides whether a
            // prompt appears.
            MountainsControl.NewDocumentEx(ShowDlgIfModified);
        }

        /// <summary>
        /// Saves the currently opened document
        /// </summary>
        public bool SaveModifiedDocument()
        {
            return MountainsControl.SaveModifiedDocument();
        }

        #endregion Public functions

        #region Private functions

        private void MountainsControl_OnDocumentTitleChanged(object sender, AxmountainsLib.IMountainsEvents_OnDocumentTitleChangedEvent e)
        {
            // The null check skips raising the event when nobody has subscribed. The title is
            // passed on unchanged, with this control as sender.
            if (TitleChanged != null)
            {
                TitleChanged(this, new StrEventArgs(e.title));
            }
        }

        private void OnIdle(object sender, EventArgs arguments)
        {
            // DoIdle is skipped while GetOcx returns null, that is, whenever the control's ActiveX
            // object does not exist.
            if (this.MountainsControl.GetOcx() != null)
                this.MountainsControl.DoIdle(-1);
        }

        #endregion Private functions

        private void MountainsControl_OnDocumentModified(object sender, AxmountainsLib.IMountainsEvents_OnDocumentModifiedEvent e)
        {
            // Keeps UnsavedDocument equal to the flag in the control's latest modification event.
            UnsavedDocument = e.modified;
        }
    }
}
