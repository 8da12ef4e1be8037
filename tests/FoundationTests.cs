using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Ellemex.Framework.Foundation;
using Ellemex.Framework.Foundation.ShellLib;
using Ellemex.Framework.Toolkit;
using Xunit;

namespace Ellemex.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void CultureHelperMapsWindowsNamesAndFallsBack()
        {
            Assert.Equal("de-DE", CultureInfoHelper.CreateFrom3LetterWindowsName("deu").Name);
            Assert.Null(CultureInfoHelper.CreateFrom3LetterWindowsName("XXX"));
            Assert.Equal("FRC", CultureInfoHelper.GetNameFromLCID(3084));
            Assert.True(CultureInfoHelper.IsLanguageSupported(new CultureInfo("pt-PT")));
            Assert.False(CultureInfoHelper.IsLanguageSupported("fr-BE"));
            // No satellite assemblies ship with the test host, so nothing but the default is chosen.
            Assert.False(CultureInfoHelper.IsLanguageAvailable("DEU"));
            Assert.Equal("en-US", CultureInfoHelper.FindAvailableCulture("FRA", null).Name);
            Assert.Equal("en-US", CultureInfoHelper.FindAvailableCulture("not a culture", null).Name);
            Assert.Null(CultureInfoHelper.FindAvailableCulture(new CultureInfo("fr-BE"), c => c.Name != "en-US"));
        }

        [Fact]
        public void AlternateCultureIsGroupPrimaryThenDefault()
        {
            Assert.Equal("fr-FR", CultureInfoHelper.GetAlternateCulture(new CultureInfo("fr-CA")).Name);
            Assert.Equal("zh-TW", CultureInfoHelper.GetAlternateCulture(new CultureInfo("zh-CN")).Name);
            Assert.Equal("en-US", CultureInfoHelper.GetAlternateCulture(new CultureInfo("de-DE")).Name);
            Assert.Equal("en-US", CultureInfoHelper.GetAlternateCulture(new CultureInfo("fr-BE")).Name);
            Assert.Null(CultureInfoHelper.GetAlternateCulture(new CultureInfo("en-US")));
        }

        [Fact]
        public void ColorTransformationsRunInOrder()
        {
            var composed = new ComposedColorTransformation();
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), composed.Transform(Color.FromArgb(10, 20, 30)).ToArgb());

            composed.AddTransformation(new MatrixMultiplicationInRgbTransformation(new Matrix3D(new double[,] { { 2, 0, 0 }, { 0, 1, 0 }, { 0, 0, 0 } })));
            Assert.Equal(Color.FromArgb(255, 20, 127).ToArgb(), composed.Transform(Color.FromArgb(200, 20, 30)).ToArgb());

            composed.Clear();
            composed.AddTransformation(new MultiplySaturationTransformation(0));
            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), composed.Transform(Color.FromArgb(255, 0, 0)).ToArgb());
            composed.AddTransformation(new MultiplyBrightnessTransformation(2));
            Assert.Equal(Color.White.ToArgb(), composed.Transform(Color.FromArgb(255, 0, 0)).ToArgb());
        }

        [Fact]
        public void NamedFormatFillsKeysAndRejectsBadTemplates()
        {
            Assert.Equal("Hi Bob, 5!", "Hi [Name], [Age]!".NamedFormat("Name", "Bob", "Age", "5"));
            Assert.Equal("3 chars", "[Length] chars".NamedFormat((object)"abc"));
            Assert.Equal("a=b", "a=[x]".NamedFormat(new KeyValuePair<string, string>("x", "b")));
            Assert.Throws<FormatException>(() => "[Missing]".NamedFormat("Name", "Bob"));
            Assert.Throws<FormatException>(() => "x [Name".NamedFormat("Name", "Bob"));
            Assert.Throws<ArgumentException>(() => "[Name]".NamedFormat("Name"));
            Assert.Null("[Missing]".TryNamedFormat(new Dictionary<string, string>()));
            Assert.Equal("no holders", "no holders".TryNamedFormat(new Dictionary<string, string>()));
        }

        [Fact]
        public void LockersGiveOneOwnerPerKey()
        {
            using (var first = new Locker<string>("k"))
            {
                Assert.True(first.Owns);
                using (var second = new Locker<string>("k"))
                    Assert.False(second.Owns);
                using (var other = new Locker<string>("other"))
                    Assert.True(other.Owns);
            }
            using (var again = new Locker<string>("k"))
                Assert.True(again.Owns);

            var outer = new RecursiveLocker<int>(7);
            var inner = outer.Duplicate();
            Assert.True(outer.Owns);
            Assert.False(inner.Owns);
            outer.Dispose();
            using (var third = new RecursiveLocker<int>(7))
                Assert.False(third.Owns);
            inner.Dispose();
            using (var fresh = new RecursiveLocker<int>(7))
                Assert.True(fresh.Owns);
        }

        [Fact]
        public void ShellPathOfARootNeedsNoShell()
        {
            Assert.Equal("/", Helpers.GetLocalizedFolderPath("/"));
        }

        [Fact]
        public void FoundationExceptionsAreCaughtAsFrameworkExceptions()
        {
            try { throw new HelpLauncherException("no help", null, HelpLauncherException.Reason.HelpFileNotFound); }
            catch (FrameworkException e) { Assert.Equal(HelpLauncherException.Reason.HelpFileNotFound, ((HelpLauncherException)e).reason); }
            Assert.IsAssignableFrom<FrameworkException>(new LicenseProhibitsStartException());
        }
    }
}
