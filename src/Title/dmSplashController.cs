/*
 * Skips straight to the title scene when the stored version string matches the running assembly's,
 * and always rewrites the stored value with the current one.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Title
{
	public class dmSplashController : MonoBehaviour
	{
		void Awake()
		{
			string str;
			if (dmCrypt.LoadFromFile("/ver.dat", out str))
			{
				if (str == VersionString())  // バージョンの一致判定を行いない
				{
					dmSceneController.Instance.LoadScene(new dmTitleSetting(Api.Status.Success));
				}
			}
			dmCrypt.WriteToFile("/ver.dat", VersionString()); // バージョン書き込み
		}

		/// <summary>
		/// Builds a timestamp string from the assembly version: Build counts days from a fixed base
		/// date and Revision counts two-second steps. So Build 100 with Revision 1800 gives the
		/// base date plus 100 days and one hour.
		/// </summary>
		string VersionString()
		{
			var assembly = Assembly.GetExecutingAssembly();
			var version = assembly.GetName().Version;
			var szMajorMinor = version.Build;   // ビルド番号
				var szRevision = version.Revision;   // リビジョン番号
			var baseDate = new DateTime(2000, 1, 1);
			var date = baseDate.AddDays(szMajorMinor);
			var data = date.AddSeconds(szRevision * 2);
			return data.ToString();
		}
	}
}
