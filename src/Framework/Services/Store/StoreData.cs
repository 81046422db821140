/*
 * Matches the top-level object of store.json; Json.NET fills root with its product entries.
 */
using System.Collections.Generic;
using UnityEngine;
using BrataRen.Framework.Services.Store;
/* This is root data for Store items. Will try to read JSON from GameData folder and populate it into
 * StoreItemData objects in an array */

namespace BrataRen.Framework.Services.Store {
	public class StoreData
	{
		public List<StoreItemData> root;
	}
}
