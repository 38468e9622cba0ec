/*
 * Checks that BaseAudioPlayer.CreateAsync returns null while the registered factory is null, and
 * otherwise builds the player through the factory and awaits its InitializeAsync before handing it
 * back.
 */
using System;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Ogc;
using Xunit;

namespace Esri.ArcGISRuntime.Tests
{
    public class BaseAudioPlayerTests
    {
        private sealed class TestPlayer : BaseAudioPlayer
        {
            internal TestPlayer(string source) : base(source)
            {
            }

            internal bool IsInitialized { get; private set; }

            /// <summary>
            /// Exposes the protected static RegisterPlayerFactory; the factory is static state
            /// shared by every BaseAudioPlayer subclass and by every test that registers one.
            /// </summary>
            internal static void Register(Func<string, BaseAudioPlayer> playerFactory) => RegisterPlayerFactory(playerFactory);

            protected override Task InitializeAsync()
            {
                IsInitialized = true;
                return Task.CompletedTask;
            }

            internal override void Play() { }

            internal override void Pause() { }

            internal override double CurrentPosition => 0;

            internal override double TotalDuration => 0;
        }

        [Fact]
        public async Task CreateAsyncMakesAnOpenPlayerWithTheRegisteredFactoryOnly()
        {
            // Clears any factory left registered earlier, so the null case holds whatever ran
            // before this test.
            TestPlayer.Register(null);
            Assert.Null(await BaseAudioPlayer.CreateAsync("sound.mp3"));

            TestPlayer.Register(source => new TestPlayer(source));
            var player = (TestPlayer)await BaseAudioPlayer.CreateAsync("sound.mp3");

            Assert.Equal("sound.mp3", player.Source);
            Assert.True(player.IsInitialized);
        }
    }
}
