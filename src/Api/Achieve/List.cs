/*
 * Requests the achievement quest list with a GET and reads the "questlist" (or "questList") array
 * of numbers into a set of ints. A null array counts as success and adds nothing.
 */
using System;
using System.Collections.Generic;

namespace Api.Achieve {
    public class List : ApiBase {

		/*
		関連情報
		 */

		/*
		returnがNullの場合は全て受け取ってることが確定しているため、
		配布チェックを行わない。
		その為、キッチリ全て判定してから返却する。
		 */
		public HashSet<int> questlist = new HashSet<int>();

		//! エンドポイント
		public override string endPoint {
			get {
				return "/achieve/list";
			}
		}

		//! メソッド
		public override Method method {
			get {
				return Method.Get;
			}
		}

		/*
		返却
		 */
		public override bool Parse( JSONObject json ) {

			JSONObject achive;

			// 項目が存在するか
			if( json.IsObject == false ) {
				return false;
			}
			// 指定項目の存在確認
			if( json.HasField("questlist") == false && json.HasField("questList") == false ) {
				return false;
			}

			// When both spellings are present, the lowercase key wins.
			achive = json.HasField ("questlist") ? json["questlist"]: json["questList"];

			// Nullの場合は返却の必要なし、成功;
			if( achive.IsNull ) {
				return true;
			}

			// 配列形式じゃないときはエラー;
			if( achive.IsArray == false ) {
				return false;
			}

			// Stops at the first element that is not a number, so ids added before it stay in
			// questlist even though Parse returns false. Duplicate ids collapse into one set
			// entry.
			for( int i=0; i<achive.list.Count; ++i ) {

				JSONObject no = achive[i];

				// 数字じゃない場合は
				if( ! no.IsNumber ) {
					return false;
				}

				// リストに追加（必ずできる為戻り値を扱わない）　
				questlist.Add ((int)no.i);
	        }

			return true;
		}

		/*
		Json出力
		 */
		public override void Write( JsonTool.Writer writer ) {
			throw new NotSupportedException();
		}
	}
}
