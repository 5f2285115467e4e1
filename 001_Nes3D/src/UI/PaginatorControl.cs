/*
 * Lets the gamepad flip pages of the sibling ScrollRectPaginator, using Up/Down for a vertical
 * paginator and Left/Right for a horizontal one, and plays a sound on each page change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UIWidgets;
using System;

namespace Nes3D.UI
{
	[RequireComponent (typeof(ScrollRectPaginator))]
	public class PaginatorControl : MonoBehaviour
	{
		private ScrollRectPaginator paginator;

		private Func<bool> backKey, forwardKey;

		void Start ()
		{
			paginator = GetComponent<ScrollRectPaginator> ();
			if (paginator.Direction == PaginatorDirection.Vertical) {
				backKey = () => ExtGamepad.Ins.ButtonDown (NesButton.Up);
				forwardKey = () => ExtGamepad.Ins.ButtonDown (NesButton.Down);
			} else {
				backKey = () => ExtGamepad.Ins.ButtonDown (NesButton.Left);
				forwardKey = () => ExtGamepad.Ins.ButtonDown (NesButton.Right);
			}
			paginator.OnPageSelect.AddListener ((index) => {
                AudioManager.Ins.FireEvent(SoundEvent.PageSelect);
            });
		}

		void Update ()
		{
			// Pages wrap: with 3 pages, back from page 0 goes to 2 and forward from 2 goes to 0;
			// back wins if both keys are down.
			if (backKey ()) {
				if (paginator.CurrentPage > 0) {
					paginator.CurrentPage--;
				} else {
					paginator.CurrentPage = paginator.Pages - 1;
				}
			} else if(forwardKey()) {
				if (paginator.CurrentPage < paginator.Pages - 1) {
					paginator.CurrentPage++;
				} else {
					paginator.CurrentPage = 0;
				}
			}
		}
	}
}
