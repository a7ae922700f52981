// Stand-in for XNA 3.1 Microsoft.Xna.Framework.GamerServices gamers: Gamer, SignedInGamer (one, at PlayerIndex.One, not on LIVE), their collections, presence, privileges, profile.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        // The one gamer signed in on this machine; the gamertag is LOTUS_GAMERTAG, else the user name.
        static readonly SignedInGamerCollection _signedInGamers = new SignedInGamerCollection(
            new List<SignedInGamer> { new SignedInGamer(PlayerIndex.One, DefaultGamertag) });
        static GamerProfile _profile;

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers => _signedInGamers;

        internal static string DefaultGamertag
        {
            get
            {
                string tag = Environment.GetEnvironmentVariable("LOTUS_GAMERTAG");
                return string.IsNullOrEmpty(tag) ? Environment.UserName : tag;
            }
        }

        public string Gamertag { get; }
        public object Tag { get; set; }

        // Completes at once (the callback runs before this returns) with a profile holding a blank picture.
        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            if (_profile == null)
                _profile = new GamerProfile(new Texture2D(null, 64, 64));
            return AsyncResults.Done(_profile, callback, asyncState);
        }

        public GamerProfile EndGetProfile(IAsyncResult result) => AsyncResults.End<GamerProfile>(result);
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex, string gamertag) : base(gamertag)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; }
        public bool IsSignedInToLive => false;
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public GamerPresence Presence { get; } = new GamerPresence();
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers) : base(gamers)
        {
        }
    }

    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers) : base(gamers)
        {
        }
    }

    // System Link sessions are allowed; LIVE ones are refused by the Net stand-in since nobody is on LIVE.
    public sealed class GamerPrivileges
    {
        public bool AllowOnlineSessions => true;
    }

    // Kept, never shown anywhere.
    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public enum GamerPresenceMode
    {
        AtMenu,
        CampaignMode,
        CoOpLevel,
        LookingForGames,
        Multiplayer,
        TutorialMode,
    }

    public sealed class GamerProfile
    {
        internal GamerProfile(Texture2D gamerPicture)
        {
            GamerPicture = gamerPicture;
        }

        public Texture2D GamerPicture { get; }
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message)
        {
        }
    }
}
