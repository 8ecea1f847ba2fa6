/*
 * Configures the list for choosing a maten base. Only characters whose daemon data has maten data
 * are shown. Those already at maximum maten are grayed out, and those that can maten with the
 * player's items and maso get a notice. Commit with one pick opens the maten scene for it, while
 * back returns to the previous scene only when that was the maten selection scene.
 */
using System.Linq;
using Party;

namespace Training {
	public class dmChoseMatenBase :  UnityEngine.MonoBehaviour {
		// Use this for initialization
		void Start () {
			
		}

		public void OnListViewStart(dmCharaListView listview){
			listview.filter = CanMatenFilter;
			// Both sets are computed once, when the list starts, from the player's characters at
			// that moment.
			listview.grayoutCharas.Add(GetMatenLimitCharas());
			listview.noticeCharas.Add(GetMatenableCharas());
		}

		public bool CanMatenFilter(dmCharacter c){
			return c.elem.daemon != null && c.elem.daemon.maten != null;
		}

		public dmCharaListView.dmGrayoutChara GetMatenLimitCharas(){
			dmCharaListView.dmGrayoutChara res = new dmCharaListView.dmGrayoutChara("最終魔転済");
			foreach(dmCharacter c in dmPlayer.Instance.characters.Values){
				if(c.maten == dmParams.MaxMaten){
					res.charas.Add(c.characterNo);
				}
			}
			return res;
		}

		public dmCharaListView.dmNoticeChara GetMatenableCharas(){
			return new dmCharaListView.dmNoticeChara(dmPlayer.Instance.characters.Where(x=>x.Value.CanMaten(dmPlayer.Instance.items, dmPlayer.Instance.point.maso)).Select(x=>x.Value.characterNo), "魔転OK");
		}

		public void OnListViewUpdate(dmCharaListView listview, dmCharaListItem listitem){
		}

		public void OnListViewCommit(dmCharaListResult result){
			// Cancel, a null list or any count other than one returns to the previous scene.
			if(result.cancel || result.select == null || result.select.Count != 1){
				dmSceneController.Instance.LoadPreviousScene();
				return;
			}
			dmMatenCharaSetting setting = new dmMatenCharaSetting();
			setting.baseChara = result.select[0];
			dmSceneController.Instance.LoadScene(setting.sceneName, setting);
		}

		public void OnListViewBack(dmCharaListResult result){
			if(dmSceneController.Instance.PreviousScene() == "04410_MatenChara_selelct"){
				dmSceneController.Instance.LoadPreviousScene();
			}else{
				dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
			}
		}
	}
}
