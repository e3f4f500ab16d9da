/*
 * A SubView that holds a search field, a grid container and an area.
 */
using UnityEngine;
using UnityEngine.UI;

public class StructureContainer : SubView {
	public GameObject area;
	public PELVIREX.GridContainer container;
	public InputField searchIF;
}
