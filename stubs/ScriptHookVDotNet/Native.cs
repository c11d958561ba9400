// Stand-in for ScriptHookVDotNet v3's native calls, not the real one: only the natives that the script
// names, each doing its work on the stand-in's world, clock, texture dictionaries and feed.
using System;
using System.Collections.Generic;
using GTA.Math;

namespace GTA.Native
{
    public enum Hash
    {
        GET_NAME_OF_ZONE,
        GET_STREET_NAME_AT_COORD,
        GET_STREET_NAME_FROM_HASH_KEY,
        GET_PED_SOURCE_OF_DEATH,
        DOES_ENTITY_EXIST,
        GET_CLOCK_HOURS,
        REQUEST_STREAMED_TEXTURE_DICT,
        HAS_STREAMED_TEXTURE_DICT_LOADED,
        IS_LOADING_SCREEN_ACTIVE,
        IS_RESULTS_SCREEN_ACTIVE,
        BEGIN_TEXT_COMMAND_THEFEED_POST,
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
        END_TEXT_COMMAND_THEFEED_POST_TICKER,
    }

    public class InputArgument
    {
        internal object Value;

        public static implicit operator InputArgument(int value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(float value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(bool value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(string value) => new InputArgument { Value = value };
        public static implicit operator InputArgument(Entity value) => new InputArgument { Value = value };
    }

    public sealed class OutputArgument : InputArgument
    {
        public T GetResult<T>() => (T)Value;
    }

    public static class Function
    {
        // A texture dictionary counts as loaded once it was requested: the art itself is not shipped.
        static readonly HashSet<string> RequestedDicts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static UI.FeedPost pending;

        internal static void Clear()
        {
            RequestedDicts.Clear();
            pending = null;
        }

        public static void Call(Hash hash, params InputArgument[] arguments) => Call<object>(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments) => (T)Run(hash, arguments);

        static object Run(Hash hash, InputArgument[] a)
        {
            switch (hash)
            {
                case Hash.GET_NAME_OF_ZONE:
                    return World.ZoneAt(At(a));
                case Hash.GET_STREET_NAME_AT_COORD:
                    a[3].Value = World.StreetHashAt(At(a));
                    // This stub always sets the fifth argument to 0, whereas the game puts a
                    // crossing road's hash there when there is one.
                    a[4].Value = 0;
                    return null;
                case Hash.GET_STREET_NAME_FROM_HASH_KEY:
                    return World.StreetName((int)a[0].Value);
                case Hash.GET_PED_SOURCE_OF_DEATH:
                    return ((Ped)a[0].Value).SourceOfDeath;
                case Hash.DOES_ENTITY_EXIST:
                    return World.HandleExists((int)a[0].Value);
                case Hash.GET_CLOCK_HOURS:
                    return World.ClockHours;
                case Hash.REQUEST_STREAMED_TEXTURE_DICT:
                    RequestedDicts.Add((string)a[0].Value);
                    return null;
                case Hash.HAS_STREAMED_TEXTURE_DICT_LOADED:
                    return RequestedDicts.Contains((string)a[0].Value);
                case Hash.IS_LOADING_SCREEN_ACTIVE:
                // This stub always returns false for both, while the game returns true whenever a
                // loading or results screen is showing.
                case Hash.IS_RESULTS_SCREEN_ACTIVE:
                    return false;
                case Hash.BEGIN_TEXT_COMMAND_THEFEED_POST:
                    pending = new UI.FeedPost { Text = "" };
                    return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    pending.Text += (string)a[0].Value;
                    return null;
                case Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT:
                    pending.IconDict = (string)a[0].Value;
                    pending.IconName = (string)a[1].Value;
                    pending.Title = (string)a[4].Value;
                    pending.Subtitle = (string)a[5].Value;
                    return null;
                case Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER:
                    UI.Notification.Post(pending);
                    pending = null;
                    return null;
                default:
                    // Any native outside this list throws in this stub, unlike the real
                    // Function.Call, which runs any native.
                    throw new NotSupportedException("The stand-in has no native " + hash);
            }
        }

        static Vector3 At(InputArgument[] a) => new Vector3((float)a[0].Value, (float)a[1].Value, (float)a[2].Value);
    }
}
