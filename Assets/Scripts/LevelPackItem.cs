/*
 * Displays one level pack's name, board size, pawn and color counts and completed-level tally, and
 * reports a click through onClick. LoadPack must run first, since it builds the mapper that
 * UpdateValues and GetHashKey read.
 */
using UnityEngine;
using System;
using P31RestKit;

public class LevelPackItem : MonoBehaviour {

	public Action<LevelPack> onClick;

	public LevelPack pack;
	
	ObjectMapper mapper;

	private string hash;

	public void LoadPack(LevelPack pack) {
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);

		if(pack == null) {
			Debug.Log("null pack");
		}

		this.pack = pack;

		UpdateValues();
	}

	void Click() {
		if(onClick != null) {
			onClick(pack);
		}
	}

	public void UpdateValues() {
		// The key joins name, lock state, completed count and the current level text; when it
		// matches the last one the redraw is skipped, so repeated calls are cheap.
		if(GetHashKey() == hash) {
			return;
		}
		
		hash = GetHashKey();

		mapper.texts["Text_PackName"].Text = (pack.order + 1).ToString("00") + "." + pack.name;
		mapper.texts["Text_PackDescription"].Text = 
			pack.width + "x" + pack.height + " " + LocalizerDB.GetInstance().GetText("Board")  + ", " +
			pack.numberOfPawns + " " + LocalizerDB.GetInstance().GetText("Pawns") + ", " +
			pack.numberOfColors + " " +  (pack.numberOfColors > 1 ? LocalizerDB.GetInstance().GetText("Colors") : LocalizerDB.GetInstance().GetText("Color")) ;

		mapper.texts["Number_Levels"].Text = pack.GetCompletedLevels() + "/" + pack.numberOfLevels;

		mapper.buttons["Button"].scriptWithMethodToInvoke = this;
		mapper.buttons["Button"].methodToInvoke = "Click";

		// Locked packs keep the lock sprite at z offset 0; unlocked ones push it to 50.
		mapper.sprites["Lock"].offset.z = pack.IsLocked() ? 0 : 50;
		mapper.sprites["Lock"].SetOffset(mapper.sprites["Lock"].offset);

		if(pack.IsLocked()) {
			mapper.texts["Number_Levels"].Text = LocalizerDB.GetInstance().GetText("TryIt");
		}
	}
	
	string GetHashKey() {
		string s = pack.name + ":";

		s += pack.IsLocked() ? "L" : "U";
		s += pack.GetCompletedLevels();
		s += mapper.texts["Number_Levels"].Text;
		return s;
	}
}
