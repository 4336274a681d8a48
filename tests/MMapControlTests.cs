/*
 * Checks how the viewer control turns a data set into a document: a surface, a surface with
 * intensity layers, a single profile, a profile series, and the version text. Each test builds its
 * data from the small 3 × 2 surface below and reads the viewer's summary text to check sizes,
 * valid points and the lowest and highest heights.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace MMTransfer.Tests
{
    /// <summary>
    /// MMapControl as the main window creates it, over the viewer stand-in, whose text is the
    /// summary of the open document.
    /// </summary>
    public class MMapControlTests
    {
        private static DataSet Surface()
        {
            // Six heights with one missing value (Int16.MinValue), so 5 are valid and they range
            // from −7 to 40; the single timestamp 2 500 000 shows as 2.5 in the comment.
            DataSet Data = new DataSet();
            Data.DataWidth = 3;
            Data.DataHeight = 2;
            Data.arrTimeStamp = new double[] { 2500000 };
            Data.arrSurface = new short[] { 10, -7, 20, Int16.MinValue, 40, 30 };
            Data.arrIntensity = new byte[] { 5, 6, 7, 8, 9, 250 };
            Data.XResolutionMM = 0.1;
            Data.YResolutionMM = 0.2;
            Data.ZResolutionMM = 0.001;
            return Data;
        }

        private static string Shown(MMapControl MMap)
        {
            return Ui.Find<Control>(MMap, "MountainsControl").Text;
        }

        [Fact]
        public void AddSurfaceOpensTheDataAsAnUnsavedDocument()
        {
            string stTitle = null;
            EventHandler<MMapControl.StrEventArgs> OnTitle = (s, e) => stTitle = e.Title;
            // TitleChanged is static, so the handler is removed in finally to keep it from firing
            // in other tests.
            MMapControl.TitleChanged += OnTitle;
            try
            {
                Ui.Run(() =>
                {
                    MMapControl MMap = new MMapControl();
                    Assert.True(MMap.AddSurface(Surface()));
                    string stShown = Shown(MMap);
                    Assert.Contains("Comment: TimeStamp: 2.5", stShown);
                    Assert.Contains("Size: 3 x 2", stShown);
                    Assert.Contains("Valid points: 5", stShown);
                    Assert.Contains("lowest -7, highest 40", stShown);
                    Assert.StartsWith("Surface ", stTitle);
                    Assert.Contains("Title: " + stTitle, stShown);
                    Assert.True(MMap.UnsavedDocument);

                    // NewDocument(false) replaces the data with an empty document, clears the
                    // unsaved flag and resets the title to Untitled.
                    MMap.NewDocument(false);
                    Assert.Contains("Empty document", Shown(MMap));
                    Assert.False(MMap.UnsavedDocument);
                    Assert.Equal("Untitled", stTitle);
                });
            }
            finally
            {
                MMapControl.TitleChanged -= OnTitle;
            }
        }

        [Fact]
        public void AddSurfaceWithIntensityOpensFourLayers()
        {
            Ui.Run(() =>
            {
                MMapControl MMap = new MMapControl();
                Assert.True(MMap.AddSurfaceWithIntensity(Surface()));
                string stShown = Shown(MMap);
                Assert.Contains("Layers: 4", stShown);
                Assert.Contains("Layer 0: MTX_ALTI, lowest -7, highest 40", stShown);
                // The missing height's intensity is stored as 0.
                Assert.Contains("Layer 1: MTX_INTENS, lowest 0, highest 250", stShown);
            });
        }

        [Fact]
        public void ProfilesOpenAsOneProfileOrASeries()
        {
            Ui.Run(() =>
            {
                MMapControl MMap = new MMapControl();
                DataSet Data = Surface();
                // The profile takes the surface's six heights; with DataHeight 1 only the first
                // row, 10, −7 and 20, is used, which gives 3 x 1 with 3 valid points.
                Data.arrProfileZ = Data.arrSurface;
                Data.arrTimeStamp = new double[] { 1000000, 2000000 };
                Data.DataHeight = 1;
                Assert.True(MMap.AddEquidistantProfile(Data));
                Assert.Contains("Size: 3 x 1", Shown(MMap));
                Assert.Contains("Valid points: 3", Shown(MMap));

                // With DataHeight 2 the same heights become two profiles, and the one missing
                // height leaves 5 valid points.
                Data.DataHeight = 2;
                Assert.True(MMap.AddEquidistantProfileSeries(Data));
                Assert.Contains("Profiles: 2", Shown(MMap));
                Assert.Contains("Valid points: 5", Shown(MMap));
            });
        }

        [Fact]
        public void VersionStringHasFourNumbers()
        {
            string stVersion = Ui.Run(() =>
            {
                string stText;
                Assert.True(new MMapControl().MountainsControl_GetVersionString(out stText));
                return stText;
            });
            Assert.Matches(new Regex(@"^\d+\.\d+\.\d+\.\d+$"), stVersion);
        }
    }
}
