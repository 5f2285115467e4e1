/*
 * Deactivates every object in the serialized VR camera rig array on Awake.
 */
using UnityEngine;

namespace Nes3D
{
	public class BuildManager : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] vrCamRigs;

		private void Awake() {
			foreach(var vrRig in vrCamRigs){
				vrRig.SetActive(false);
			}
		}
	}
}
