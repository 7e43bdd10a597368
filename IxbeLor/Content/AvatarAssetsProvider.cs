/*
 * Supplies avatar sprites from a bundled asset, loaded from Resources by the name AvatarImages on
 * first use and then cached. A name-to-sprite dictionary is built once from the asset's list.
 * GetUserAvatarAsync prefers a bundled sprite whose name equals the avatar id, and downloads from
 * the URL only when the id is empty or unknown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using UnityEngine;

namespace IxbeLor.Content
{
  public class AvatarAssetsProvider : LazySingleton<AvatarAssetsProvider>
  {
    private AvatarImagesContainer _avatarImagesContainer;
    private AvatarImagesContainer AvatarImagesContainer => _avatarImagesContainer ?? (_avatarImagesContainer = Resources.Load<AvatarImagesContainer>("AvatarImages"));
    
    private Dictionary<string, Sprite> _avatarElementsMap;
    /// <summary>
    /// ToDictionary throws if two elements share a name.
    /// </summary>
    public Dictionary<string, Sprite> AvatarElementsMap => _avatarElementsMap ?? (_avatarElementsMap = AvatarImagesContainer.AvatarElements.ToDictionary(e => e.Name, e => e.Sprite));
    
    public int IndexByName(string avatarName)
    {
      return AvatarImagesContainer.AvatarElements.FindIndex((e => e.Name == avatarName));
    }
    
    public SpriteAndNameElement AvatarByIndex(int index)
    {
      // An out-of-range index, including the -1 that IndexByName returns for an unknown name,
      // falls back to the first element.
      if (index < 0 || index >= AvatarImagesContainer.AvatarElements.Count)
      {
        Debug.LogError("Index out of range. Changing to default - 0");
        index = 0;
      }

      return AvatarImagesContainer.AvatarElements[index];
    }

    public async Task<Sprite> GetUserAvatarAsync(string avatarUrl, string avatarId, CancellationToken cancellationToken)
    {
      if (!avatarId.IsNullOrEmpty() && AvatarElementsMap.TryGetValue(avatarId, out var sprite))
      {
        return sprite;
      }

      return await FileLoader.Instance.DownloadSpriteAsync(avatarUrl, cancellationToken: cancellationToken);
    }
  }
}
