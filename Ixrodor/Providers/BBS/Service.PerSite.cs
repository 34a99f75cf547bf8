/*
 * Entry point over the three site providers, tried in the fixed order Nichannel, Shitaraba,
 * ChatChannel. ParseUrl and GetBoard use the first provider whose ParseUri accepts the URL, or
 * return null when none does. RetrieveBoardList concatenates every provider's list, so an
 * exception from any provider's menu fetch or parse propagates and no list is returned.
 */
using System;
using System.Collections.Generic;

namespace Ixrodor.Providers.BBS
{
    public static class Service
    {
        private static readonly BoardProviderImpl prov2ch = new Nichannel.BoardProviderExt();
        private static readonly BoardProviderImpl provsita = new Shitaraba.BoardProviderExt();
        private static readonly BoardProviderImpl provcha2 = new ChatChannel.BoardProviderExt();

        public static BoardProvider[] BoardProviders
        {
            // Builds a new array on each call, holding the same three shared provider instances.
            get { return new BoardProvider[] { prov2ch, provsita, provcha2 }; }
        }

        public static BoardInfo? ParseUrl(Uri url, string title)
        {
            foreach (var item in BoardProviders)
            {
                var bi = item.ParseUri(url, title);
                if (bi != null)
                {
                    return bi;
                }
            }
            return null;
        }

        public static Board GetBoard(Uri url, string title)
        {
            foreach (var item in BoardProviders)
            {
                var bi = item.ParseUri(url, title);
                if (bi != null)
                {
                    return item.GetBoard(bi.Value);
                }
            }
            return null;
        }

        public static BoardInfo[] RetrieveBoardList()
        {
            var result = new List<BoardInfo>();
            foreach (var item in BoardProviders)
            {
                result.AddRange(item.RetrieveBoardList());
            }

            return result.ToArray();
        }
    }
}
