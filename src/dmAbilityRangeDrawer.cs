/*
 * Presents an ability's reach both as a picture and as text. Range pictures are drawn into a
 * caller-owned 250x250 texture made by InitRange, laid out as a 5x5 grid of 50-pixel cells. The
 * user is drawn in yellow and reachable cells in dark red, or cyan for healing abilities. Floor
 * and Map ranges swap in ready-made sprites instead of drawing. SetRangeText builds up to three
 * lines: hit style, attack attributes and targeting priority. MaxAbilityRange picks which
 * ability's reach to show.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class dmAbilityRangeDrawer {
	/// <summary>
	/// The self anchors are pixel corners of grid cells, each being cell index times 50 plus the
	/// 2-pixel edge used by TranslatePosition: 2 is column 0, 102 is the middle row or column, and
	/// 202 is column 4.
	/// </summary>
	const int EnemySelfPosX = 2;
	const int EnemySelfPosY = 102;
	const int FriendSelfPosX = 202;
	const int FriendSelfPosY = 102;
	const int CenterSelfPosX = 102;
	const int CenterSelfPosY = 102;

	const int ChipPixelSize = 250;
	const int Chip2Pixcel = 50;

	const int ChipMax = 2;
	const int EdgePixel = 2;

	static Color SelfColor = new Color(1.0f, 1.0f, 0.0f);//黄色
	static Color TargetColor = new Color(0.78039217f, 0.20784314f, 0.20784314f);//暗赤
	static Color HealColor   = new Color(0.0f, 1.0f, 0.87058824f);//シアン

	public static void InitRange(out Sprite sprite, out Texture2D texture){

		texture = new Texture2D(ChipPixelSize,ChipPixelSize,TextureFormat.RGBA32,false);
		// Point filtering keeps the cell edges hard when the small texture is scaled up.
		texture.filterMode = FilterMode.Point;
		
		sprite = Sprite.Create(texture, new Rect(0, 0, ChipPixelSize, ChipPixelSize), Vector2.zero);
	}

	public static void SetRange(dmAbilityData ability, int chipMax, dmChipPos chipSize, Image RangeImage, Sprite RangeSprite, Texture2D RangeTexture, bool isFriend, Sprite attack_allrange_sprite, Sprite heal_allrange_sprite){
		if (ability != null){
			//キャラクターの射程に応じてテクスチャを書き換える
			DrawRange(RangeImage, ability, chipMax, chipSize, RangeSprite, RangeTexture, isFriend, attack_allrange_sprite, heal_allrange_sprite);
		}
		else{
			FillColor(RangeTexture, new Color(1.0f, 1.0f, 1.0f, 0f));
			RangeTexture.Apply();
			RangeImage.sprite = RangeSprite;
		}
	}

	public static void SetRangeText(dmCharacter chara, dmAbilityData ability, TextMeshProUGUI text){
	
		if (ability == null){
			text.text = string.Empty;
			return;
		}
		string add = ability.wide == dmAbilityData.Wide.Wide ? "マス攻撃" : string.Empty;
		
		bool is1hit = false;

		// The one-hit note applies only to single-target abilities. Forward, cone and wide ranges
		// need a distance above 1, Round needs either distance to be at least 1, and Floor and Map
		// always qualify.
		if (ability.target == dmAbilityData.Target.One){
			switch(ability.range){

				case dmAbilityData.Range.Forward1: //前1
				case dmAbilityData.Range.Forward2: //前2
				case dmAbilityData.Range.Forward3: //前3
				case dmAbilityData.Range.Forward4: //前4
				case dmAbilityData.Range.Forward5: //前5
				case dmAbilityData.Range.Cone: //射線内円
				case dmAbilityData.Range.Wide1: //拡1
				case dmAbilityData.Range.Wide2: //拡2
				case dmAbilityData.Range.Wide3: //拡3
				case dmAbilityData.Range.Wide4: //拡4
				case dmAbilityData.Range.Wide5: //拡5				
				is1hit 
					= (ability.rangeMaxDist > 1
					|| ability.rangeMinDist > 1);
				break;
				
				case dmAbilityData.Range.Round: //距離限定円
					is1hit = (ability.rangeMinDist >= 1 || ability.rangeMaxDist >= 1);
				break;

				case dmAbilityData.Range.Floor: //ﾌﾛｱ
				case dmAbilityData.Range.Map: //MAP
					is1hit = true;
				break;

				default: break;
			}
			
		}
		if (is1hit){
			if (add != string.Empty){
				add += "・";
			}
			add += "1箇所攻撃";
		}

		// Example: a wide one-hit ability yields マス攻撃・1箇所攻撃 followed by a line break. Attributes
		// and priorities are each joined with slashes, and only the attribute line ends with its
		// own break.
		if (add != string.Empty){
			add += "\n";
		}

		bool first = true;
		if (ability.attr != null){
			foreach(var attr in ability.attr){
			
				if (first){
					first = false;
				}
				else{
					add += "/";
				}

				add += dmAbilityData.AttackAttrToJapanease(attr);
			}
			if (!first){
				add += "\n";
			}
		}
		
		first = true;
		if (chara != null){

			if (chara.firstTarget != null){
				foreach(var t in chara.firstTarget){
			
					if (first){
						first = false;
					}
					else{
						add += "/";
					}
					add += t + "優先";
				}
			}
			if (chara.firstTargetDivision != null){
				foreach(var t in chara.firstTargetDivision){
			
					if (first){
						first = false;
					}
					else{
						add += "/";
					}
					add += dmDivisionData.Division2Japanease(t) + "優先";
				}
			}
			if (chara.firstTargetLongRange){
			
				if (first){
					first = false;
				}
				else{
					add += "/";
				}
				add += "遠距離優先";
			}
		}
		text.text = add;
	}

	public static dmAbilityData MaxAbilityRange(dmAttackData attackdata){
		if (attackdata == null){
			return null;
		}
		return MaxAbilityRange(attackdata.abilities);
	}

	public static dmAbilityData MaxAbilityRange(dmActiveSkillData activeskill){
		if (activeskill == null){
			return null;
		}

		return MaxAbilityRange(activeskill.abilities);
	}

	public static dmAbilityData MaxAbilityRange(List<dmAbilityData> abilities){
		if (abilities == null || abilities.Count == 0){
			return null;
		}

		// The highest Range value wins, and ties are settled by the larger rangeMaxDist. On a full
		// tie the earlier ability stays, so the result depends on the enum's declared order.
		dmAbilityData ability = null;

		foreach(var ab in abilities){
			if (ability == null){
				ability = ab;
			}
			else if (ability.range < ab.range){
				ability = ab; //射程が長くを採用する
			}
			else if (ability.range == ab.range && ability.rangeMaxDist < ab.rangeMaxDist){ //射程が同じなら距離で判断する
				ability = ab; //射程が長くを採用する
			}
		}
		return ability;
	}

	/// <summary>
	/// Counts as healing for explicit healing, for any delete-buff ability, and for add-buff
	/// abilities where at least one listed buff ID resolves to an entry flagged as buff.
	/// </summary>
	static bool IsHealAbility(dmAbilityData ability){

		if (ability.isHealing)
		{
			return true;
		}
		else if (ability.type == dmAbilityData.Type.AddBuff)
		{
			foreach (var bufid in ability.addbuffset){
				var buff = dmBuffDataSet.Get().Find(bufid);
				if (buff != null && buff.buff){
					return true;
				}
			}
		}else if (ability.type == dmAbilityData.Type.DelBuff)
		{
			return true;
		}
		return false;
	}

	static void DrawRange(Image image, dmAbilityData ability, int chipMax, dmChipPos chipSize, Sprite sprite, Texture2D texture, bool isFriend, Sprite attack_allrange_sprite, Sprite heal_allrange_sprite){
		if (ability == null){
			return;
		}

		//デフォルトだと射程ALLなので、そのマップ全体を表示する
		if (ability.range == dmAbilityData.Range.Floor || ability.range == dmAbilityData.Range.Map){
			image.sprite = IsHealAbility(ability) ? heal_allrange_sprite: attack_allrange_sprite;
			return;
		}

		FillColor(texture, new Color(1.0f, 1.0f, 1.0f, 0f));

		//射程を表示する
		DrawRange(texture, ability, chipMax, chipSize, isFriend);

		// Apply uploads the edited pixels; without it the sprite would keep showing the previous
		// range.
		texture.Apply();

		image.sprite = sprite;
	}

	/// <summary>
	/// Writes only into the texture's CPU copy; callers call Apply afterwards.
	/// </summary>
	static void FillColor(Texture2D texture, Color color){
		
		var pixels = texture.GetPixels();
		for(int i = 0;i < pixels.Length;i++){
			pixels[i] = color;
		}
		texture.SetPixels(pixels);
	}

	static void DrawRange(Texture2D texture, dmAbilityData ability, int chipMax, dmChipPos chipSize, bool isFriend){

		int screen_posx;
		int screen_posy;

		// chip_offset moves ability-relative positions so the user's origin lands on its drawn
		// cell. Round centres the user and needs no shift.
		dmChipPos chip_offset = dmChipPos.zero;
		
		if (ability.range == dmAbilityData.Range.Round) {
			FillRect(texture, CenterSelfPosX, CenterSelfPosY, Chip2Pixcel - 4, Chip2Pixcel - 4, SelfColor);
		}
		else if (!isFriend) {
			if (chipMax == 1) {
				FillRect(texture, EnemySelfPosX, EnemySelfPosY, Chip2Pixcel - 4, Chip2Pixcel - 4, SelfColor);
				//自分がちゃんと表示されるようにxを-2ずらす
				chip_offset = new dmChipPos(-2, 0);
			}
			else if (chipSize.isSquare && chipMax <= 2) {
				// Example: a 2x2 enemy gets offset x -1 and z -1, and a 96x96 yellow block drawn
				// from pixel (2,102) that covers the two leftmost columns of the middle and upper
				// rows.
				chip_offset.x = chipSize.x - 1 - 2;
				chip_offset.y = 0;
				chip_offset.z = -Mathf.FloorToInt(chipSize.z / 2f);
				FillRect(texture, EnemySelfPosX, EnemySelfPosY - (Mathf.CeilToInt(chipSize.z / 2f) - 1) * Chip2Pixcel, chipSize.x*Chip2Pixcel - 4, chipSize.z * Chip2Pixcel - 4, SelfColor);
			}
			else {

				// Otherwise the user is drawn one column wide and chipSize.x cells tall. With
				// chipSize.x 3 the block starts at y 52 and spans 146 pixels, three rows centred
				// on the middle.
				chip_offset.x = -2;
				chip_offset.y = 0;
				chip_offset.z = -Mathf.FloorToInt(chipSize.x / 2f);

				FillRect(texture, EnemySelfPosX, EnemySelfPosY - (Mathf.CeilToInt(chipSize.x / 2f) - 1) * Chip2Pixcel, Chip2Pixcel - 4, chipSize.x * Chip2Pixcel - 4, SelfColor);
			}
		}
		else {

			if (chipMax == 1) {
				FillRect(texture, FriendSelfPosX, FriendSelfPosY, Chip2Pixcel - 4, Chip2Pixcel - 4, SelfColor);

				chip_offset = new dmChipPos(2, 0);
			}
			else if (chipSize.isSquare && chipMax <= 2) {
				chip_offset.x = 2 - chipSize.x + 1;
				chip_offset.y = 0;
				chip_offset.z = Mathf.CeilToInt(chipSize.z / 2f) - 1;
				FillRect(texture, FriendSelfPosX - (chipSize.x - 1) * Chip2Pixcel, FriendSelfPosY - (Mathf.CeilToInt(chipSize.z / 2f) - 1) * Chip2Pixcel, chipSize.x*Chip2Pixcel - 4, chipSize.z * Chip2Pixcel - 4, SelfColor);
			}
			else {
				chip_offset.x = 2;
				chip_offset.y = 0;
				chip_offset.z = Mathf.CeilToInt(chipSize.x / 2f) - 1;

				FillRect(texture, FriendSelfPosX, FriendSelfPosY - (Mathf.CeilToInt(chipSize.x / 2f) - 1) * Chip2Pixcel, Chip2Pixcel - 4, chipSize.x * Chip2Pixcel - 4, SelfColor);
			}
		}

		// The angle argument is 90 for friends and 270 for enemies. Each listed cell is drawn 46
		// pixels square, leaving a 4-pixel gap between neighbours.
		var list = ability.ListupRange(isFriend ? 90 : 270);

		Color color = IsHealAbility(ability) ? HealColor : TargetColor;

		foreach(var pos in list){
			if (TranslatePosition(pos + chip_offset, out screen_posx, out screen_posy)){
				FillRect(texture, screen_posx, screen_posy, Chip2Pixcel-4, Chip2Pixcel-4, color);
			}
		}
		return;
	}

	static bool TranslatePosition(dmChipPos pos, out int x, out int y){
		x = y = 0;
		
		// Cells more than two steps from the centre fall outside the 5x5 grid and are skipped.
		if (pos.x < -2 || pos.x > 2){
			return false;
		}

		if (pos.z < -2 || pos.z > 2){
			return false;
		}

		//row - col。自分の位置は真中、左上を001とする。
		x = (2 + pos.x) * Chip2Pixcel + EdgePixel;
		// Larger z maps lower in the texture, whose origin is bottom-left; for example, pos (1, z
		// -1) gives pixel (152, 152).
		y = (2 - pos.z) * Chip2Pixcel + EdgePixel;
		return true;
	}

	/// <summary>
	/// Reads the block only to get an array of the right length, then overwrites every entry and
	/// writes the same block back.
	/// </summary>
	static void FillRect(Texture2D texture, int x, int y, int width, int height, Color color){
		var pixels = texture.GetPixels(x, y, width, height);
		
		for(int i = 0;i < pixels.Length;i++){
			pixels[i] = color;
		}
		texture.SetPixels(x, y, width, height, pixels);
	}
}
