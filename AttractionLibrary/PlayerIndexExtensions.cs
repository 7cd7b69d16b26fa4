/*
 * Gamer checks for a player slot, plus small enum helpers built on reflection. CanBuyGame needs a
 * signed-in gamer who is on Live and has purchase privileges, while CanSaveGame only needs a gamer
 * signed in to Live. EnumTools lists, names and parses the values of an enum type.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace AttractionLibrary
{
    public static class PlayerIndexExtensions
    {
        public static bool CanBuyGame(this PlayerIndex player)
        {
            // Null when no gamer is signed in at that player index; both methods treat that as
            // "no".
            var signedInGamer = Gamer.SignedInGamers[player];

            if(signedInGamer == null)
            {
                return false;
            }

            if(!signedInGamer.IsSignedInToLive)
            {
                return false;
            }

            return signedInGamer.Privileges.AllowPurchaseContent;
        }

        public static bool CanSaveGame(this PlayerIndex player)
        {
            var signedInGamer = Gamer.SignedInGamers[player];

            if (signedInGamer == null)
            {
                return false;
            }

            return signedInGamer.IsSignedInToLive;
        }
    }

    public static class EnumTools
    {
        public static T[] GetValues<T>()
        {
            // For an enum, the public static fields are exactly its named members; the composite
            // value__ field is an instance field, so it is left out.
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static);

            T[] retn = new T[fields.Length];

            for (int i = 0; i < retn.Length; i++)
            {
                // Each field is read with a null target because it is static; a T whose static
                // fields are not of type T throws InvalidCastException here.
                retn[i] = (T)fields[i].GetValue(null);
            }

            return retn;
        }

        public static string GetName<T>(T value)
        {
            return Enum.GetName(typeof(T), value);
        }

        public static T Parse<T>(string value)
        {
            // Matching is case-sensitive, and an unknown name throws ArgumentException.
            return (T)Enum.Parse(typeof(T), value, false);
        }
    }
}
