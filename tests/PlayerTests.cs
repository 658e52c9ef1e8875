/*
 * Drives the podcast player through the UI and checks the player lines printed to the console, the
 * stored playback position and the read flag. The first test plays episode b2p08, then changes
 * speed, pauses, seeks with the slider and the step buttons, and favourites it. It then starts a
 * second phone on the same data folder to check that playback resumes at the saved position. The
 * second test points two episodes at generated WAV headers of 3900 s and 3000 s. This checks the
 * ninety percent listened threshold and the hour field shown only for episodes of an hour or more.
 */
using System;
using System.IO;
using LandeVel.Host;
using LandeVel.Models;
using Xunit;

namespace LandeVel.Tests
{
    public class PlayerTests
    {
        /// <summary>Episode #11 (row 8 of the podcasts tab) lasts 7 s.</summary>
        const string Episode = "b2p08";

        [Fact]
        public void PlayerPlaysPausesStepsSeeksChangesSpeedMarksListenedAndResumesAtTheNextStart()
        {
            var phone = Phones.SignedIn("player@example.com");
            // The data folder is captured now so that the second start below reuses this phone's
            // data.
            var folder = Phone.DefaultDataFolder;
            var mark = Phones.Printed.Length;
            var screen = Phones.Past(phone, "tap Podcasts", "tap 8 Ouvir");
            Assert.Contains($"[player] play {Api.Root}media/{Episode}.wav (00:00:07)", Since(mark));
            Assert.Contains("[Qualicast #11 – Gestão de riscos]", screen);

            screen = Phones.Past(phone, "tap Qualicast #11", "tap 1x velocidade", "answer 1.5x");
            Assert.Contains("PlayerPage", screen);
            Assert.Contains("[1.5x velocidade]", screen);
            Assert.Contains("[player] speed 1.5x", Since(mark));

            Assert.Contains("[dark_play_circle]", phone.Do("tap dark_pause_circle"));
            Assert.Contains("[player] pause at", Since(mark));
            // Pausing saves a non-zero PlaybackTime on the stored post.
            Assert.True(Stored(Episode).PlaybackTime > 0);

            // At 6 s of 7 s the slider is below ninety percent (6.3 s), so the episode is not yet
            // read.
            Assert.Contains("00:06", phone.Do("type slider 6"));
            Assert.False(Preferences.IsRead(Episode));
            // Stepping back from 6 s reaches 00:00:00, and stepping forward reaches the 7 s end,
            // which marks the episode read.
            phone.Do("tap rotate_left");
            Assert.Contains("[player] seek to 00:00:00", Since(mark));
            phone.Do("tap rotate_right");
            Assert.Contains("[player] seek to 00:00:07", Since(mark));
            Assert.True(Preferences.IsRead(Episode));

            Assert.Contains("[Baixar] [Favoritar] [Adicionar à lista]", phone.Do("tap dots_white"));
            phone.Do("answer Favoritar");
            Assert.True(Preferences.IsFavorite(Episode));
            screen = phone.Do("tap information_outline");
            Assert.Contains("PostReaderPage", screen);
            Assert.Contains("Gestão de riscos", screen);

            // The slider is left at 2 s, so the next start is expected to seek there.
            Phones.Past(phone, "back", "type slider 2");
            Assert.Empty(phone.Errors);
            var again = Phone.Start(folder, Api.Url);
            mark = Phones.Printed.Length;
            screen = Phones.Past(again, "tap Podcasts", "tap 8 Ouvir");
            Assert.Contains("[player] seek to 00:00:02", Since(mark));
            Assert.Contains("[dark_close]", screen);
            Assert.DoesNotContain("[dark_close]", again.Do("tap dark_close"));
            // Played to its end, the episode shows the play button again.
            Assert.Contains("[dark_play_circle]", Phones.Past(again, "tap 8 Ouvir", "wait 6"));
            Assert.Empty(again.Errors);
        }

        [Fact]
        public void AnEpisodeCountsAsListenedFromNinetyPercentAndItsTimesShowHoursOnlyWhenItLastsAnHour()
        {
            var phone = Phones.SignedIn("noventa@example.com");
            var folder = Phones.NewFolder();
            phone.Do("tap Podcasts");
            using (var db = App.GetConnection())
            {
                // Points the first two episodes' Podcast field at the generated files, so the
                // player reads their announced lengths.
                db.Execute("UPDATE posts SET Podcast = ? WHERE Hash = ?", Wav(folder, "longo.wav", 3900), "b2p01");
                db.Execute("UPDATE posts SET Podcast = ? WHERE Hash = ?", Wav(folder, "curto.wav", 3000), "b2p02");
            }

            // 3900 s shows as 01:05:00, and 90% of it is 3510 s. At 3509 s, shown as 00:58:29, the
            // episode is not read yet; 3510 s reaches the threshold.
            var screen = Phones.Past(phone, "tap 1 Ouvir", "tap Qualicast #18", "tap dark_pause_circle", "type slider 3509");
            Assert.Contains("00:58:29\n01:05:00\n", screen);
            Assert.False(Preferences.IsRead("b2p01"));
            phone.Do("type slider 3510");
            Assert.True(Preferences.IsRead("b2p01"));

            // 3000 s is under an hour, so both times drop the hours field: 250 s shows as 04:10
            // and the length as 50:00.
            screen = Phones.Past(phone, "back", "tap 2 Ouvir", "tap Qualicast #17", "tap dark_pause_circle", "type slider 250");
            Assert.Contains("04:10\n50:00\n", screen);
            Assert.Empty(phone.Errors);
        }

        /// <summary>A WAV header announcing the given length (8000 bytes a second); the samples are left out.</summary>
        static string Wav(string folder, string name, int seconds)
        {
            var path = Path.Combine(folder, name);
            using var w = new BinaryWriter(File.Create(path));
            // This is the 44-byte PCM header: the RIFF size is 36 plus the data size, with one
            // channel at 8000 Hz and 8 bits, so byte rate 8000 and block align 1. The data chunk
            // announces seconds*8000 bytes but none follow; for 3900 s that is 31,200,000 bytes.
            w.Write("RIFF"u8); w.Write(36 + seconds * 8000); w.Write("WAVEfmt "u8); w.Write(16);
            w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
            w.Write("data"u8); w.Write(seconds * 8000);
            return path;
        }

        static string Since(int mark) => Phones.Printed.Substring(mark);

        static Post Stored(string hash)
        {
            using var db = App.GetConnection();
            return db.Find<Post>(hash);
        }
    }
}
