// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (Xbox LIVE trial, marketplace, sign-in),
// written from the game's calls only. Billing and sign-in are outside services: the game always sees
// "trial, nobody signed in" unless a test calls Guide.SetTrialMode / Gamer.SignIn / Gamer.SignOut.
// The marketplace and the message box only log to the console.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using XnaXbox;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Warning,
    }

    public static class Guide
    {
        private static volatile bool _isTrialMode = true;

        public static bool IsTrialMode => _isTrialMode;
        public static bool IsVisible => false;

        // Observable by tests: how often, and for whom, the marketplace was asked for.
        public static int MarketplaceShownCount { get; private set; }
        public static PlayerIndex? LastMarketplacePlayer { get; private set; }

        // For tests only: true = trial (unpaid, the default), false = full game.
        public static void SetTrialMode(bool isTrialMode) => _isTrialMode = isTrialMode;

        public static void ShowMarketplace(PlayerIndex player)
        {
            MarketplaceShownCount++;
            LastMarketplacePlayer = player;
            Console.WriteLine("[Guide] ShowMarketplace for " + player + " (no marketplace here)");
        }

        // Logs the message and completes at once, as if dismissed without a choice.
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[Guide] " + icon + " message box: " + title + ": " + text);
            return CompletedResult.Complete(null, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result) => null;
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        // For tests only: sign a gamer in on a controller, or sign them out.
        public static SignedInGamer SignIn(PlayerIndex player, bool allowPurchaseContent, bool isSignedInToLive = true)
        {
            var gamer = new SignedInGamer(isSignedInToLive, allowPurchaseContent);
            SignedInGamers.Set(player, gamer);
            return gamer;
        }

        public static void SignOut(PlayerIndex player) => SignedInGamers.Set(player, null);
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(bool isSignedInToLive, bool allowPurchaseContent)
        {
            IsSignedInToLive = isSignedInToLive;
            Privileges = new GamerPrivileges(allowPurchaseContent);
        }

        public bool IsSignedInToLive { get; }
        public GamerPrivileges Privileges { get; }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges(bool allowPurchaseContent) { AllowPurchaseContent = allowPurchaseContent; }

        public bool AllowPurchaseContent { get; }
    }

    public sealed class SignedInGamerCollection
    {
        private readonly SignedInGamer[] _gamers = new SignedInGamer[4];

        internal SignedInGamerCollection() { }

        // The gamer signed in on that controller, or null.
        public SignedInGamer this[PlayerIndex player] => _gamers[(int)player];

        internal void Set(PlayerIndex player, SignedInGamer gamer) => _gamers[(int)player] = gamer;
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
