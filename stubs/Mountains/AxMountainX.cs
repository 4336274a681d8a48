// Stand-in for the surface viewer's ActiveX control (namespace AxmountainsLib). The viewer is a
// host program that this machine lacks; this plain control opens the documents that the
// studiable stand-in saves and shows a text summary of the open one: title, comment, kind, size,
// layers or profiles, valid points (mask 9) and the lowest and highest valid value.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using mountainsLib;

namespace AxmountainsLib
{
    /// <summary>
    /// A plain Windows Forms control stands in for the viewer. Loading a file makes it the current,
    /// unsaved document, titled by its kind and a running count. Showing a document redraws a text
    /// summary and then raises the title-changed and modified events, in that order.
    /// </summary>
    public class IMountainsEvents_OnDocumentTitleChangedEvent
    {
        public string title;

        public IMountainsEvents_OnDocumentTitleChangedEvent(string title)
        {
            this.title = title;
        }
    }

    public class IMountainsEvents_OnDocumentModifiedEvent
    {
        public bool modified;

        public IMountainsEvents_OnDocumentModifiedEvent(bool modified)
        {
            this.modified = modified;
        }
    }

    public delegate void IMountainsEvents_OnDocumentTitleChangedEventHandler(object sender, IMountainsEvents_OnDocumentTitleChangedEvent e);
    public delegate void IMountainsEvents_OnDocumentModifiedEventHandler(object sender, IMountainsEvents_OnDocumentModifiedEvent e);

    public class LanguagePreferences
    {
        public Language CurrentLanguage { get; set; }
    }

    public class ViewerPreferences
    {
        private readonly LanguagePreferences m_Language = new LanguagePreferences();

        public LanguagePreferences Language { get { return m_Language; } }
    }

    public class AxMountainX : Control, ISupportInitialize
    {
        private readonly ViewerPreferences m_Preferences = new ViewerPreferences();
        private Studiable m_Document;
        private string m_stTitle = "";
        private bool m_bModified;
        private int m_iDocumentCount;

        public event IMountainsEvents_OnDocumentTitleChangedEventHandler OnDocumentTitleChanged;
        public event IMountainsEvents_OnDocumentModifiedEventHandler OnDocumentModified;

        public AxMountainX()
        {
            BackColor = Color.White;
            ShowDocument(null, "Untitled", false);
        }

        /// <summary>
        /// The stand-in keeps no persisted control state; null is accepted.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public ViewerPreferences Preferences { get { return m_Preferences; } }

        public int MajorVersion { get { return GetType().Assembly.GetName().Version.Major; } }
        public int MinorVersion { get { return GetType().Assembly.GetName().Version.Minor; } }
        public int RevisionNumber { get { return GetType().Assembly.GetName().Version.Build; } }
        public int BuildNumber { get { return GetType().Assembly.GetName().Version.Revision; } }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// Returns this control itself once its handle exists, unlike an ActiveX host, whose GetOcx
        /// returns the underlying COM object.
        /// </summary>
        public object GetOcx()
        {
            return IsHandleCreated ? this : null;
        }

        public void DoIdle(int iTimeOut)
        {
        }

        /// <summary>
        /// Opens the file as the new document; it is unsaved until SaveModifiedDocument.
        /// </summary>
        public void LoadStudiable(string stFileName, FileFormat Format, MultiLayerOpeningMode Mode)
        {
            Studiable Doc = Studiable.Load(stFileName);
            m_iDocumentCount++;
            string stKind = Doc.Kind == DSStudiableType.MTX_SERIE ? "Series" : Doc.YSize == 1 ? "Profile" : "Surface";
            ShowDocument(Doc, stKind + " " + m_iDocumentCount, true);
        }

        public void NewDocumentEx(bool bShowDlgIfModified)
        {
            if (bShowDlgIfModified && m_bModified)
            {
                SaveModifiedDocument();
            }
            ShowDocument(null, "Untitled", false);
        }

        /// <summary>
        /// Asks for a file name for an unsaved document and saves it there; false when cancelled.
        /// </summary>
        public bool SaveModifiedDocument()
        {
            if (!m_bModified || m_Document == null)
            {
                return true;
            }
            using (SaveFileDialog Dialog = new SaveFileDialog())
            {
                Dialog.Title = "Save " + m_stTitle;
                Dialog.FileName = m_stTitle + ".mnt";
                if (Dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                m_Document.save(Dialog.FileName, FileFormat.mfMountains);
            }
            SetModified(false);
            return true;
        }

        private void ShowDocument(Studiable Doc, string stTitle, bool bModified)
        {
            m_Document = Doc;
            m_stTitle = stTitle;
            Text = Summary();
            Invalidate();
            if (OnDocumentTitleChanged != null)
            {
                OnDocumentTitleChanged(this, new IMountainsEvents_OnDocumentTitleChangedEvent(stTitle));
            }
            SetModified(bModified);
        }

        private void SetModified(bool bModified)
        {
            m_bModified = bModified;
            if (OnDocumentModified != null)
            {
                OnDocumentModified(this, new IMountainsEvents_OnDocumentModifiedEvent(bModified));
            }
        }

        private string Summary()
        {
            StringBuilder Text = new StringBuilder("Surface viewer stand-in\r\nTitle: " + m_stTitle + "\r\n");
            if (m_Document == null)
            {
                return Text.Append("Empty document").ToString();
            }
            Text.Append("Comment: " + m_Document.comment + "\r\n");
            Text.Append("Kind: " + m_Document.Kind + "\r\n");
            Text.Append("Size: " + m_Document.XSize + " x " + m_Document.YSize + "\r\n");
            if (m_Document.Series.Count > 0)
            {
                Text.Append("Profiles: " + m_Document.Series.Count + "\r\n");
            }
            if (m_Document.Layers.Count > 0)
            {
                Text.Append("Layers: " + m_Document.Layers.Count + "\r\n");
                foreach (var Layer in m_Document.Layers)
                {
                    Text.Append("Layer " + Layer.Key + ": " + Layer.Value.Kind + Range(Layer.Value.ValidPoints()) + "\r\n");
                }
            }
            double[] arrValid = m_Document.Measured().SelectMany(s => s.ValidPoints()).ToArray();
            Text.Append("Valid points: " + arrValid.Length + "\r\n");
            Text.Append("Valid values:" + Range(arrValid).Substring(1));
            return Text.ToString();
        }

        private static string Range(System.Collections.Generic.IEnumerable<double> Values)
        {
            double[] arrValues = Values.ToArray();
            if (arrValues.Length == 0)
            {
                return ", no valid value";
            }
            return string.Format(CultureInfo.InvariantCulture, ", lowest {0}, highest {1}", arrValues.Min(), arrValues.Max());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Point(8, 8), ForeColor);
        }
    }
}
