/*
 * Grid element used in edit mode, which can refresh its container and toggle and save its
 * pictogram's visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditContainerElement : GridElement, PELVIREX.IGridElement
{
	public CanvasGroup canvasGroup;

	public virtual void Init(object ob, PELVIREX.GridContainer container, PELVIREX.ObjectMethod onClick)
	{
		base.Initialize(ob, container, onClick);
		canvasGroup = GetComponent<CanvasGroup>();
	}

	public virtual void Delete()
	{
		
	}

	public void RefreshContainer()
	{
		container.Refresh();
	}

	public void HideElement()
	{
		// Flips visibility and saves every visibility flag through UserConfig.
		pictogram.visible = !pictogram.visible;
		UserConfig.SaveVisibles();
	}
}
