/*
 * A ScriptableObject asset that lists name and sprite pairs. AvatarElements returns the serialized
 * list itself rather than a copy, so changes made through it alter the asset's in-memory data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxbeLor.Content
{
  [CreateAssetMenu(menuName = "GameService/Resources/AvatarImages", fileName = "AvatarImages")]
  public class AvatarImagesContainer : ScriptableObject
  {
    public List<SpriteAndNameElement> AvatarElements => avatarElements;
    
    [SerializeField] private List<SpriteAndNameElement> avatarElements = new List<SpriteAndNameElement>();
  }

  [System.Serializable]
  public class SpriteAndNameElement
  {
    public string Name => name;
    public Sprite Sprite => sprite;
    
    [SerializeField] private string name;
    [SerializeField] private Sprite sprite;
  }
}
