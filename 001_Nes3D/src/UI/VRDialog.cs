/*
 * Shows a dialog on a VR canvas by following the base dialog's show steps. It sets title, message
 * and icon, reparents under the given or topmost canvas, and optionally opens a modal backdrop. It
 * then raises, places and activates the dialog and builds its buttons.
 */
using UnityEngine;
using UIWidgets;
using System.Collections.Generic;
using CurvedUI;

namespace Nes3D.UI
{
    public class VRDialog : Dialog
    {
        
        public virtual void Show(string title = null, string message = null, IList<DialogButton> buttons = null, string focusButton = null, Vector3? position = null, Sprite icon = null, bool modal = false, Sprite modalSprite = null, Color? modalColor = null, Canvas canvas = null, RectTransform content = null, System.Action onClose = null, System.Func<int, bool> onCancel = null)
        {
            if (IsTemplate)
            {
                Debug.LogWarning("Use the template clone, not the template itself: DialogTemplate.Clone().Show(...), not DialogTemplate.Show(...)");
            }
            if (position == null)
            {
                // The default is the new parent's local origin, applied after reparenting.
                position = new Vector3(0, 0, 0);
            }

            SetInfo(title, message, icon);

            var target = (canvas != null) ? canvas.transform : Utilites.FindTopmostCanvas(gameObject.transform);
            if (target != null)
            {
                // Passing false keeps the local position values rather than the world pose.
                transform.SetParent(target, false);
            }

            if (modal)
            {   
                ModalKey = ModalHelper.Open(this, modalSprite, modalColor);
                // Only when Open returns a key does the backdrop get a CurvedUIVertexEffect, which
                // lets it bend with a curved canvas.
                if (ModalKey.HasValue)
                {
                    ModalHelper.GetInstance(ModalKey.Value).AddComponentIfMissing<CurvedUIVertexEffect>();
                }
            }
            else
            {
                ModalKey = null;
            }

            transform.SetAsLastSibling();
            transform.localPosition = position.Value;
            gameObject.SetActive(true);
            CreateButtons(buttons, focusButton);
        }
    }
}
