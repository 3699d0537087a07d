/*
 * Covers the first launch: the slides, registration of the device with the server, the price and
 * order limit read from it, and how the reported app version or an unreachable host changes what
 * the user sees. Version and host come from environment variables that the tests set and reset in
 * finally, because all tests share one process and fixture.
 */
using System;
using MinnanoMeishi;
using Xunit;

namespace CardApp.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void FirstStartShowsSlidesThenTopPage()
        {
            // A start without keepData opens on the slides, as on a first launch.
            var phone = app.Start();
            Assert.IsType<SlidePage>(phone.CurrentPage);

            phone.Do("tap はじめる");
            phone.Do("tap 閉じる");

            Assert.IsType<TopPage>(phone.CurrentPage);
            Assert.Contains("名刺がありません", phone.Screen());
        }

        [Fact]
        public void FirstStartRegistersDeviceAndReadsPriceAndLimit()
        {
            Environment.SetEnvironmentVariable("CARDAPP_VERSION", "0.9.5");
            try
            {
                var screen = app.Start().Do("tap はじめる");
                // The quantity limit is asked for once the Udid appears, polled once a second.
                app.Phone.Do("wait 1500");

                // The Udid is exactly 32 ASCII letters or digits.
                Assert.Matches("^[A-Za-z0-9]{32}$", DeviceInfoManager.Instance.Udid);
                // The price and quantity limit from the server land in static Constants fields.
                Assert.Equal(1100, Constants.SetPrice);
                Assert.Equal(10, Constants.OrderMax);
                // An older, still supported version gets the optional update notice.
                Assert.Contains("お知らせ", screen);
                Assert.Contains("[OK]", screen);
            }
            finally
            {
                // Passing null removes the variable, so later tests report the app's own version.
                Environment.SetEnvironmentVariable("CARDAPP_VERSION", null);
            }
        }

        [Fact]
        public void UnsupportedVersionIsSentToTheStore()
        {
            Environment.SetEnvironmentVariable("CARDAPP_VERSION", "0.8.0");
            try
            {
                var screen = app.Start().Do("tap はじめる");
                // Version 0.8.0 gets a dialog offering the store; answering it opens the store
                // address.
                screen = app.Phone.Do("answer ストアへ移動");

                Assert.Contains("open uri: https://play.google.com/", screen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CARDAPP_VERSION", null);
            }
        }

        [Fact]
        public void NoServerMeansNoIdAlert()
        {
            // A host where nothing answers makes the ID request fail, so the Udid stays empty and
            // an alert is shown.
            Environment.SetEnvironmentVariable("CARDAPP_HOST", "http://127.0.0.1:9/");
            try
            {
                var screen = app.Start().Do("tap はじめる");

                Assert.Contains("IDの取得に失敗しました", screen);
                Assert.True(string.IsNullOrEmpty(DeviceInfoManager.Instance.Udid));
            }
            finally
            {
                // Points the app back at the fixture's server, trailing slash included, for the
                // tests that follow.
                Environment.SetEnvironmentVariable("CARDAPP_HOST", app.Url + "/");
            }
        }
    }
}
