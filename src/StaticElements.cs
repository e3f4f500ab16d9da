/*
 * Scene-wide holder of shared UI references, such as canvases, prefabs, sprites and loaders,
 * reached through a lazily found singleton.
 */
using UnityEngine;
using UnityEngine.Events;

public class StaticElements : MonoBehaviour {
	public UnityEvent initializators;
	public GameObject listVerticalPrefab;
	public PELVIREX.BoxGame boxGame;
	public Canvas mainCanvas;
	public Canvas ninjaCanvas;
	public Transform canvasContainer;
	public Camera ninjaCamera;
	public Font defaultFont;
	public GameObject loader;
	public GameObject cornerLoader;
	public Sprite cyrorixLogo;
	public Sprite tablicaSprite;
	public Sprite strukturaSprite;
	public Sprite taskSprite;
	public Sprite pictogramSprite;
	public GameObject fileBrowser;
	public GameObject deleteCover;

	#region Lazy Singleton
	private static StaticElements instance;

	public static StaticElements Instance
	{
		get
		{
			if (instance == null)
			{
				// FindObjectsOfTypeAll also returns inactive objects. The first match is cached,
				// and when no instance exists, indexing element 0 throws.
				instance = Resources.FindObjectsOfTypeAll(typeof(StaticElements))[0] as StaticElements;
			}

			return instance;
		}
	}
	#endregion
}
