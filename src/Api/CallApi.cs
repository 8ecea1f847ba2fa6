using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System;
using System.IO;
using System.Text;

namespace Api
{
	public class CallApi
	{
		static public Coroutine Call<T>( MonoBehaviour behaviour, T api, Action<T, Status> onSuccess=null, Action<T, Status> onError=null ) where T : ApiInterface
		{
			return behaviour.StartCoroutine( Call<T>(api,onSuccess,onError) );
		}

		/// <summary>
		/// Runs ApiBase's chain: beforeApi first (its result to beforeApiDone/Error; a failure stops
		/// here), then the request itself with up to retryCount tries on a network or HTTP error, then on
		/// success afterApi (afterApiDone/Error), Done(status) and last onSuccess.
		/// </summary>
		static public IEnumerator Call<T>(T api, Action<T, Status> onSuccess=null, Action<T, Status> onError=null) where T : ApiInterface
		{
			ApiBase chain = api as ApiBase;
			if (chain == null)
			{
				yield return Send(api, onSuccess, onError, 1);
				yield break;
			}
			bool ok = true;
			ApiInterface before = chain.beforeApi;
			if (before != null)
			{
				ok = false;
				yield return Call(before, (a, s) => { ok = true; chain.beforeApiDone(a, s); }, chain.beforeApiError);
				if (!ok)
				{
					if (onError != null) onError.Invoke(api, Status.Fatal);
					yield break;
				}
			}
			ok = false;
			Status result = Status.Fatal;
			yield return Send(api, (a, s) => { ok = true; result = s; }, onError, chain.retryCount);
			if (!ok)
			{
				yield break;
			}
			ApiInterface after = chain.afterApi;
			if (after != null)
			{
				yield return Call(after, chain.afterApiDone, chain.afterApiError);
			}
			chain.Done(result);
			if (onSuccess != null)
			{
				onSuccess.Invoke(api, result);
			}
		}

		static IEnumerator Send<T>(T api, Action<T, Status> onSuccess, Action<T, Status> onError, int tries) where T : ApiInterface
		{
			float begin = Time.realtimeSinceStartup;
			JSONObject postdata = null;

			using (UnityWebRequest www = GetUnityWebRequest(api, ref postdata ))
			{
				yield return www.SendWebRequest();

				if(www.isNetworkError || www.isHttpError)
				{
					if (tries > 1)
					{
						yield return Send(api, onSuccess, onError, tries - 1);
						yield break;
					}
					dmDebug.LogError(www.error + "\n" + www.downloadedBytes.ToString() + "/" + www.uploadedBytes.ToString());
					dmDebug.LogError( api.method.ToString() + "[" + Config.Get().networkConfig.apiURL + api.endPoint + "]" );
					yield return ErrorSequence( api, onError );
				}
				else
				{
					string text = www.downloadHandler.text;
					dmDebug.Log( api.method.ToString() + "[" + Config.Get().networkConfig.apiURL + api.endPoint + "]\n" + www.responseCode.ToString() + "\n" + text );

					JSONObject json = new JSONObject(text);

					if (json.IsNull)
					{
						yield return ErrorSequence( api, onError );
					}
					else if (json.HasField("status") && json["status"].IsNumber && (int)json["status"].i == (int)Status.Maintenance)
					{
						dmDebug.LogError("call api maintenance");
						yield return ApiErrorSequence(api, (Status)json["status"].i, json, onError);
					}
					else if (json.HasField("status") && json["status"].IsNumber && (int)json["status"].i == (int)Status.ResourceUpdate)
					{
						dmDebug.Log("call api resource update");
						yield return ApiErrorSequence(api, (Status)json["status"].i, json, onError);
					}
					else if (json.HasField("status") && json["status"].IsNumber && (int)json["status"].i == (int)Status.ClientUpdate)
					{
						dmDebug.Log("call api client update");
						yield return ApiErrorSequence(api, (Status)json["status"].i, json, onError);
					}
					else if(api.fatalApi && json.HasField("status") && ( (json["status"].IsNumber && (int)json["status"].i == (int)Status.Fatal) || (json["status"].IsNumber && (int)json["status"].i == (int)Status.RetryOver) || ( json["status"].IsString && json["status"].str == "99" ) ) )
					{
						dmDebug.LogError("call api fatal");
						yield return ApiErrorSequence(api, Status.Fatal, json, onError);
					}
					else if (api.fatalApi && json.HasField("status") && json["status"].IsNumber && (int)json["status"].i == (int)Status.NewVersion)
					{
						yield return ApiErrorSequence(api, Status.NewVersion, json, onError);
					}
					else if (api.fatalApi && json.HasField("status") && json["status"].IsNumber && (int)json["status"].i == (int)Status.FraudByItem)
					{
						yield return ApiErrorSequence(api, Status.FraudByItem, json, onError);
					}
					else
					{
						if( ParseBody( www, api, json, postdata ) )
						{
							if (onSuccess != null)
							{
								onSuccess.Invoke(api, ApiInterface.GetStatus(json));
							}
						}
						else
						{
							dmDebug.LogError("error at api " + api.method + " " + api.endPoint );
							dmDebug.LogError( www.GetResponseHeader("Content-Length") );
							dmDebug.LogError( "respond data : " + Uri.EscapeDataString( json.ToString() ) );

							yield return ErrorSequence( api, onError );
						}
					}
				}
			}

#if UNITY_EDITOR
			float after = Time.realtimeSinceStartup;
			dmDebug.LogWarning( "API/" + (after-begin) + " : " + api);
#endif
		}

		static IEnumerator ErrorSequence<T>(T api, Action<T, Status> onError) where T : ApiInterface
		{
			if (onError != null)
			{
				onError.Invoke(api, Status.Fatal);
			}

			var dialog = dmConfirmDialog.Create("通信エラーが発生しました。\n通信環境の良いところでプレイしてください。",
				"閉じる",
				false
				);

			while (!dialog.closed)
			{
				yield return null;
			}

			dialog.Close();

			dialog = dmConfirmDialog.Create(api.GetErrorMessage(Status.Fatal),
				"閉じる",
				false
				);

			while (!dialog.closed)
			{
				yield return null;
			}

			var titlesetting = new Title.dmTitleSetting(Status.Fatal);

			if(dmSceneController.Instance.sceneName == titlesetting.sceneName)
			{
				dmPlayer.Instance.error = dmPlayer.Error.Network;
				dialog.Close();
			}
			else
			{
				dmSceneController.Instance.LoadScene(titlesetting);
			}
		}

		private void OnClickMaintenanceDialog()
		{
			Application.Quit();
		}

		private void OnClickVersionUpDialog()
		{
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.nordeto.dm");
		}

		static IEnumerator ApiErrorSequence<T>( T api, Status status, JSONObject response, Action<T, Status> onError ) where T : ApiInterface
		{
			bool done = false;

			if( onError != null )
			{
				onError.Invoke( api, status );
			}

			var dialog = dmNoticeDialog.Create(GetApiErrorTitle( status, response ),
				GetApiErrorMessage( status, response ),
				() => { done = true; },
				null
				);

			while ( !done )
			{
				yield return null;
			}

			if (status == Status.Maintenance)
			{
				Application.Quit();
			}
			else if (status == Status.ClientUpdate)
			{
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.nordeto.dm");
			}

			var titlesetting = new Title.dmTitleSetting(status); 

			if( dmSceneController.Instance.sceneName == titlesetting.sceneName )
			{
				dmPlayer.Instance.error = dmPlayer.Error.Network;
			}
			else
			{
				var dialog2 = dmConfirmDialog.Create(api.GetErrorMessage(status),
					"閉じる",
					false
					);

				while (!dialog2.closed)
				{
					yield return null;
				}

				dmSceneController.Instance.LoadScene(titlesetting);
			}
		}

		static string GetApiErrorTitle( Status status, JSONObject response)
		{
			switch (status)
			{
				case Status.Success:
				case Status.NoRegist:
					return null;

				case Status.Maintenance:
					if (response.HasField("maintenance") && response["maintenance"].IsString && !string.IsNullOrEmpty(response["maintenance"].str) )
					{
						return "メンテナンス中です。";
					}
					else
					{
						return string.Empty;
					}

				case Status.ResourceUpdate:
					return "更新データがあります";

				case Status.ClientUpdate:
					return "最新バージョンに更新してください。";

				case Status.Fatal:
					return "エラーが発生しました。";

				default:
					return "通信エラーが発生しました。";
			}
		}

		static string GetApiErrorMessage(Status status, JSONObject response)
		{
			switch (status)
			{
				case Status.Success:
				case Status.NoRegist:
					return null;

				case Status.Maintenance:
					if (response.HasField("maintenance") && response["maintenance"].IsString)
					{
						return response["maintenance"].str;
					}
					else
					{
						return "メンテナンス中です。";
					}

				case Status.ResourceUpdate:
					return "新しいデータをダウンロードします。";

				case Status.ClientUpdate:
					if (response.HasField("versionup") && response["versionup"].IsString)
					{
						return response["versionup"].str;
					}
					else
					{
						return "ダンまつま！をプレイいただくため、\\n最新バージョンに更新をお願いいたします。\\nOKを押すと、アプリストアに移動します。";
					}

				case Status.Fatal:
					return "再度発生するようでしたらサポートにご連絡ください";

				default:
					return "通信環境の良いところでプレイしてください。";
			}
		}

		static UnityWebRequest GetUnityWebRequest(ApiInterface api, ref JSONObject postdata )
		{
			UnityWebRequest www = null;
			switch( api.method )
			{
			case Method.Get:
#if OUTPUT_DEBUGLOG
				dmDebug.Log("API GET[" + Config.Get().networkConfig.apiURL + api.endPoint + "]");
#endif
				www = UnityWebRequest.Get( Config.Get().networkConfig.apiURL + api.endPoint + GetParam(api.postData, api.authApi ));
				break;

			case Method.Post:

				postdata = api.postData;
				if ( postdata == null )
				{
					postdata = new JSONObject(JSONObject.Type.OBJECT);
				}
				if(!api.authApi)
				{
					postdata.SetField("guid", dmPlayer.Instance.guid);
					postdata.SetField("session", dmPlayer.Instance.session);
				}
#if OUTPUT_DEBUGLOG
				dmDebug.Log("API POST["+Config.Get().networkConfig.apiURL + api.endPoint+"]");
#endif //OUTPUT_DEBUGLOG

				www = new UnityWebRequest(Config.Get().networkConfig.apiURL + api.endPoint, "POST");
				www.uploadHandler   = new UploadHandlerRaw( Encoding.UTF8.GetBytes(postdata.ToString()) );
				www.downloadHandler = new DownloadHandlerBuffer();
				www.SetRequestHeader("Content-Type", "application/json; charset=UTF-8");

				break;
			default:
				break;
			}

			return www;
		}

		static bool ParseBody(UnityWebRequest www, ApiInterface api, JSONObject json, JSONObject postdata)
		{
			return api.Parse( json );
		}

		static string sep( ref bool first )
		{
			if( first )
			{
				first = false;
				return "?";
			}

			return "&";
		}

		static string GetParam( JSONObject json, bool auth )
		{
			bool first = true;

			string ret = string.Empty;

			if( !auth )
			{
				ret = "?guid=" + dmPlayer.Instance.guid + 
					"&session=" + dmPlayer.Instance.session;

				first = false;
			}

			ret += sep(ref first) + "ver=0.01";

			if( json != null )
			{
				if( json.IsString )
				{
					ret += sep(ref first);
					ret += UrlEscape( json.str );
				}
				else if( json.IsNumber )
				{
					ret += sep(ref first);
					ret += json.i.ToString();
				}
				else if( json.IsObject )
				{
					for( int i=0; i<json.keys.Count; ++i )
					{
						ret += sep(ref first);
						ret += json.keys[i];
						ret += "=";
						if( json.list[i].IsString )
						{
							ret += UrlEscape( json.list[i].str );
						}
						else if( json.list[i].IsNumber )
						{
							ret += json.list[i].i.ToString();
						}
					}
				}
			}

			// 最後にキャッシュのため、タイムスタンプを追加	
			string tick = "tick=" + System.DateTime.Now.Ticks.ToString();
			ret += sep(ref first) + tick;

			return ret;
		}

		static string UrlEscape( string value )
		{
			return WWW.EscapeURL(value);
		}
	}
}
