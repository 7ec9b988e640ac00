/*
 * Resolves a user-typed item name to an ItemIndex. A numeric string is taken as an index and kept
 * only if valid; otherwise the uppercased text is searched for inside each item's internal name
 * and its localized name with spaces, punctuation and {n} placeholders stripped. Matches are
 * ranked by similarity, and GetItemFromPartial returns the best one or ItemIndex.None.
 */
using HG;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ZenveVel {
	public static class Utils {
		public static ItemIndex GetItemFromPartial(string name) {
			return GetItemsFromPartial(name).DefaultIfEmpty(ItemIndex.None).First();
		}

		private static string GetLangInvar(string baseToken) {
			if (baseToken is null) return "";
			return RemoveSpacesAndAlike(Language.GetString(baseToken));
		}

		/// <summary>
		/// A hit scores 1000 for a prefix match plus partial length minus full length: s "Knurl"
		/// with partial "KNU" gives 1000+3-5=998, while "GOLD" inside "BonusGoldPackOnKill" gives
		/// 4-19=-15. No hit scores int.MinValue.
		/// </summary>
		private static int GetSimilarity(string s , string partial) {
			if (string.IsNullOrEmpty(partial) || !s.ToUpper().Contains(partial)) return int.MinValue;
			int value = s.StartsWith(partial, StringComparison.InvariantCultureIgnoreCase) ? 1000 : 0;
			return value + partial.Length - s.Length;
		}

		private static string RemoveSpacesAndAlike(string input) {
			return Regex.Replace(input, @"[ '(),-]|\{\d+\}", string.Empty);
		}

		private struct MatchSimilarity {
			public int similarity;
			public ItemIndex item;
		}

		private static IEnumerable<ItemIndex> GetItemsFromPartial(string name) {
			if (TextSerialization.TryParseInvariant(name, out int indexValue)) {
				var itemIndex = (ItemIndex)indexValue;
				if (ItemCatalog.IsIndexValid(ref itemIndex)) {
					yield return itemIndex;
				}

				yield break;
			}

			name = name.ToUpperInvariant();

			var matches = new List<MatchSimilarity>();

			foreach (var itemDef in ItemCatalog.allItemDefs) {
				var langInvar = GetLangInvar(itemDef.nameToken).ToUpper();
				if (!itemDef.name.ToUpper().Contains(name) && !langInvar.Contains(name)) continue;
				matches.Add(new MatchSimilarity {
					similarity = Math.Max(GetSimilarity(itemDef.name, name), GetSimilarity(langInvar, name)),
					item = itemDef.itemIndex
				});
			}

			var matchesOrdered = matches.OrderByDescending(m => m.similarity).GetEnumerator();
			while (matchesOrdered.MoveNext()) {
				yield return matchesOrdered.Current.item;
			}
		}
	}
}
