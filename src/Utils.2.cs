using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections;
using MonoMod.RuntimeDetour;
using IL.RoR2.Networking;
using MonoMod.Cil;
using RoR2.Skills;
using Mono.Cecil.Cil;

namespace ZenveVel
{
    public static class Utils
    {
        /// <summary>
        /// Returns the best match, or ItemIndex.None when nothing matches.
        /// </summary>
        public static ItemIndex GetItemFromPartial(string name) => GetItemsFromPartial(name).DefaultIfEmpty(ItemIndex.None).First();
        
        private static IEnumerable<ItemIndex> GetItemsFromPartial(string name)
        {
            // A numeric name is taken as a raw item index and yields at most one item, with no
            // name matching.
            if (TextSerialization.TryParseInvariant(name, out int number))
            {
                ItemIndex item = (ItemIndex)number;
                if (ItemCatalog.IsIndexValid(ref item))
                {
                    yield return item;
                }

                yield break;
            }

            name = name.ToUpperInvariant();
            var candidates = new List<MatchSimilarity>();

            foreach (var item in ItemCatalog.allItemDefs)
            {
                // Matches against both the internal name and the localized display name with
                // spaces and punctuation removed.
                var invariantToken = GetLangInvar(item.nameToken).ToUpper();

                if (!item.name.ToUpper().Contains(name) && !invariantToken.Contains(name))
                {
                    continue;
                }

                candidates.Add(new MatchSimilarity
                {
                    similarity = Math.Max(GetSimilarity(item.name, name), GetSimilarity(invariantToken, name)),
                    item = item.itemIndex,
                });
            }

            foreach (var m in candidates.OrderByDescending(m => m.similarity))
            {
                yield return (ItemIndex)m.item;
            }
        }

        private struct MatchSimilarity
        {
            public int similarity;
            public object item;
        }

        private static string GetLangInvar(string baseToken)
        {
            if (baseToken == null)
            {
                return "";
            }

            return RemoveSpacesAndAlike(Language.GetString(baseToken));
        }

        // The higher the number, the better the similarity 
        private static int GetSimilarity(string s, string partial)
        {
            if (string.IsNullOrEmpty(partial) || !s.ToUpper().Contains(partial))
            {
                return int.MinValue;
            }

            // A prefix match adds 1000, and shorter names rank higher: "KNU" against "KNURL"
            // scores 1000 + 3 - 5 = 998.
            var score = s.StartsWith(partial, StringComparison.InvariantCultureIgnoreCase) ? 1000 : 0;

            return score + partial.Length - s.Length;
        }

        private static string RemoveSpacesAndAlike(string input)
        {
            // Also strips format placeholders such as {0} from the localized text.
            return Regex.Replace(input, @"[ '(),-]|\{\d+\}", string.Empty);
        }
    }
}
