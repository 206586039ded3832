/*
 * Turns the camera while a pointer drags the panoramic strip, and keeps the strip's texture window
 * aligned with the new heading. Only one pointer drives a drag at a time: OnBeginDrag claims it,
 * OnDrag acts only for that pointer, and OnEndDrag releases it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImageRotatorZone : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public int currentPointerId = -1;
	public float textureDelta = 0.25f;

	private bool rotate;
	private RectTransform rectTr;
	private RawImage rawImg;
	public float tilingX;
	public float offsetX;

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (rotate)
			return;

		rotate = true;
		currentPointerId = eventData.pointerId;
		rectTr = GetComponent<RectTransform>();
		rawImg = GetComponentInChildren<RawImage>();
	}
	public void OnDrag(PointerEventData eventData)
	{
		if (rotate && eventData.pointerId == currentPointerId)
		{
			Camera cam = BaseApplication.GetInstance().CameraMgr.GetCamera();
			float fovRad = cam.fieldOfView * Mathf.Deg2Rad; // vertical Field of view in Rad
			float hFOVrad = 2 * Mathf.Atan(Mathf.Tan(fovRad / 2) * cam.aspect); // horizontal FOV in Rad
			float hFOVdeg = hFOVrad * Mathf.Rad2Deg; // horrizontal field of view in degree
			
			// Dragging across the full width turns the camera by one horizontal field of view. For
			// example, 100 px on a 400 px strip with a 91.5° FOV turns it by about 22.9°.
			float scaleFactor = eventData.delta.x / rectTr.rect.size.x; // en clic : mouseMove = 1
			float deltaAngle = hFOVdeg * scaleFactor;
			BaseApplication.GetInstance().CameraMgr.RotateCamAround(-deltaAngle);
			
			Rect uv = rawImg.uvRect;
			// The window is recomputed from the camera's actual yaw, not accumulated from the
			// drags. At a yaw of 90°, uv.x becomes textureDelta + 0.25.
			float angle = (cam.transform.eulerAngles.y + 360000f) % 360;
			uv.x = textureDelta + angle / 360f;
			rawImg.uvRect = uv;
			BaseApplication.GetInstance().TouchMng.AddIgnoredPosition(eventData.position);
		}

	}
	public void OnEndDrag(PointerEventData eventData)
	{
		if (eventData.pointerId == currentPointerId)
		{
			currentPointerId = int.MinValue;
			rotate = false;
		}
	}
}
