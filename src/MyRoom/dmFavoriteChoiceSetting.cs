/*
 * Scene setting that makes the scene controller load the favorite choice scene.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Party;
using Api;

namespace MyRoom
{
	public class dmFavoriteChoiceSetting : dmSceneController.ISceneSetting
	{
	    public string sceneName { get{ return "08010_favorite_choice"; } }
	}
}
