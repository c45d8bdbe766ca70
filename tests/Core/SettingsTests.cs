using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// Sound settings and wallpapers: both read SpringBoard's files through a backup and write them
    /// back through a restore, which reboots the device; so each test has a device of its own.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SoundSettingsLoadAndSaveThroughTheBackup()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                SoundSettingManager sound = ((IOSDevice)standIn.Device).Settings.SoundSetting;
                Assert.True(sound.Load(null, null).WaitDone());
                Assert.Equal("system:Opening", sound.CallRingtone);
                Assert.Equal("system:Note", sound.SmsRingtone);
                Assert.True(sound.RingVibrate);
                Assert.False(sound.KeyboardSound);

                sound.SmsRingtone = "system:Chord";
                sound.KeyboardSound = true;
                Assert.True(sound.Save(null, null).WaitDone());

                NSDictionary prefs = NSDictionary.FromFile(Path.Combine(standIn.Root, "var/mobile/Library/Preferences/com.apple.springboard.plist"));
                Assert.Equal("system:Chord", prefs.TryGetValue("sms-sound-identifier", string.Empty));
                Assert.True(prefs.TryGetValue("keyboard", false));
                Assert.Equal("system:Opening", prefs.TryGetValue("ringtone", string.Empty));
            }
        }

        [Fact]
        public void WallpapersLoadAndSaveThroughTheBackup()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                WallpaperSettingManager wallpapers = (WallpaperSettingManager)((IOSDevice)standIn.Device).Settings.WallpapaperSetting;
                Assert.True(wallpapers.Load(null, null).WaitDone());
                Wallpaper[] items = wallpapers.Items.Cast<Wallpaper>().ToArray();
                Assert.Equal(new[] { WallpaperType.Home, WallpaperType.Lock }, items.Select(w => w.Type).ToArray());
                using (Image home = Image.FromFile(items[0].Path))
                {
                    Assert.Equal(new Size(4, 6), home.Size);
                }

                string picture = Path.Combine(Path.GetTempPath(), "j6-" + Guid.NewGuid().ToString("N") + ".png");
                using (Bitmap bitmap = new Bitmap(20, 30))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.Red);
                    }
                    bitmap.Save(picture, ImageFormat.Png);
                }
                wallpapers.BeginTransaction();
                Wallpaper added = (Wallpaper)wallpapers.Items.Add(picture, WallpaperType.Home);
                IAsyncTask put = added.Put(new FileProvider(picture), null, null);
                Assert.True(wallpapers.Commit(-1, null, null).WaitDone());
                Assert.True(put.WaitDone());

                // The device's home screen bitmap now holds the picture fitted to its 750x1334 screen.
                byte[] data = File.ReadAllBytes(Path.Combine(standIn.Root, "var/mobile/Library/SpringBoard/HomeBackground.cpbitmap"));
                Assert.Equal(750, BitConverter.ToInt32(data, data.Length - 20));
                Assert.Equal(1334, BitConverter.ToInt32(data, data.Length - 16));
                int middle = 667 * 752 * 4 + 375 * 4;
                Assert.Equal(new byte[] { 0, 0, 255, 255 }, data.Skip(middle).Take(4).ToArray());
            }
        }
    }
}
