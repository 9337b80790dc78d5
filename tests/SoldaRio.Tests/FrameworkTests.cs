/*
 * Tests two helpers from SoldaRio.Framework: FullMessage on exceptions, and
 * Windows.RegisterInStartup with IsRegisterInStartup. The startup test runs an add, check and
 * remove cycle against a value under the current user's Run key.
 */
using Microsoft.Win32;
using SoldaRio.Framework;
using System;
using Xunit;

namespace SoldaRio.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void FullMessageJoinsMessagesOutermostFirst()
        {
            var ex = new Exception("outer", new InvalidOperationException("inner"));

            // Every message is followed by Environment.NewLine, including the last, and the outer
            // exception comes before its inner one.
            Assert.Equal("outer" + Environment.NewLine + "inner" + Environment.NewLine, ex.FullMessage());
        }

        [Fact]
        public void RegisterInStartupAddsAndRemovesTheRunValue()
        {
            // Windows always has the Run key; Mono's registry does not until something creates it.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Dispose();

            Windows.RegisterInStartup(true, "SoldaRio.Tests", "/opt/soldario/service.exe");
            Assert.True(Windows.IsRegisterInStartup("SoldaRio.Tests"));
            using (var run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Equal("/opt/soldario/service.exe", run.GetValue("SoldaRio.Tests"));

            Windows.RegisterInStartup(false, "SoldaRio.Tests", "/opt/soldario/service.exe");
            Assert.False(Windows.IsRegisterInStartup("SoldaRio.Tests"));

            // The test fails if removing a name that was never added throws, and that name must
            // still read as not registered.
            Windows.RegisterInStartup(false, "SoldaRio.Tests.Never", "/opt/soldario/service.exe");
            Assert.False(Windows.IsRegisterInStartup("SoldaRio.Tests.Never"));
        }
    }
}
