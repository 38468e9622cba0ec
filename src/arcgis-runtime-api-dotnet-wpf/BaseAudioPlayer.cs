using System;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Ogc
{
/// <summary>
/// A player for one audio source; the platform registers the factory that makes its players.
/// </summary>
internal abstract class BaseAudioPlayer : IDisposable
{
#region Fields

    private static Func<string, BaseAudioPlayer> s_playerFactory;

#endregion Fields

#region Constructors

    protected BaseAudioPlayer(string source)
    {
        Source = source;
    }

#endregion Constructors

#region Methods

    protected static void RegisterPlayerFactory(Func<string, BaseAudioPlayer> playerFactory)
    {
        s_playerFactory = playerFactory;
    }

    /// <summary>
    /// Makes a player for the source and opens it; null when no platform player is registered.
    /// </summary>
    internal static async Task<BaseAudioPlayer> CreateAsync(string source)
    {
        Func<string, BaseAudioPlayer> playerFactory = s_playerFactory;
        if (playerFactory == null)
        {
            return null;
        }

        BaseAudioPlayer player = playerFactory(source);
        await player.InitializeAsync();
        return player;
    }

    protected abstract Task InitializeAsync();

    internal abstract void Play();

    internal abstract void Pause();

    internal abstract double CurrentPosition { get; }

    internal abstract double TotalDuration { get; }

    internal string Source { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

#endregion Methods
}
}
