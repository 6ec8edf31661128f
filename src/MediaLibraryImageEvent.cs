/*
 * UnityEvent carrying the Texture2D for stretch, zoom and letterbox actions.
 */
using UnityEngine;
using UnityEngine.Events;

public class MediaLibraryImageEvent : UnityEvent<Texture2D>
{
}
