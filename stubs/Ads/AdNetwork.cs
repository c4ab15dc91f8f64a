// Stands in for the ad network SDK (rewarded video and banner); the game's files name none.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdNetwork
{
    public static class RewardedVideo
    {
        const float loadSeconds = 1f, playSeconds = 2f;
        static Dictionary<string, int> caps;
        static readonly Dictionary<string, int> shows = new Dictionary<string, int>();

        static bool available;
        public static event Action<bool> AvailabilityChanged;
        // placement, watched to the end
        public static event Action<string, bool> Closed;

        // capPerPlacement: most shows per placement; placements not in it are never capped.
        public static void Init(Dictionary<string, int> capPerPlacement)
        {
            caps = capPerPlacement;
            shows.Clear();
            SetAvailable(false);
            Load();
        }

        public static bool IsPlacementCapped(string placement)
        {
            return caps.TryGetValue(placement, out int cap) && shows.GetValueOrDefault(placement) >= cap;
        }

        public static void Show(string placement)
        {
            Debug.Log("[ads] rewarded video " + placement);
            shows[placement] = shows.GetValueOrDefault(placement) + 1;
            SetAvailable(false);
            StubTimer.After(playSeconds, () =>
            {
                Closed?.Invoke(placement, true);
                Load();
            });
        }

        static void Load() { StubTimer.After(loadSeconds, () => SetAvailable(true)); }

        static void SetAvailable(bool now)
        {
            if (available == now) return;
            available = now;
            AvailabilityChanged?.Invoke(now);
        }
    }

    public static class Banner
    {
        public static bool IsShowing { get; private set; }

        public static void Show()
        {
            IsShowing = true;
            Debug.Log("[ads] banner shown");
        }

        public static void Hide()
        {
            IsShowing = false;
            Debug.Log("[ads] banner hidden");
        }
    }
}
