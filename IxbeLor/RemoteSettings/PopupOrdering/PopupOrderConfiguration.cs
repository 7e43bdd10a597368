/*
 * Holds popup ordering data serialized by Unity. PopupOrderConfig describes one popup's type,
 * enabled flag and order index. PopupOrderConfiguration exposes the default order sorted by
 * OrderIndex and the app-launch nodes keyed by popup type. Both are built on first access and
 * cached, so changes to the serialized lists after that point are not reflected.
 */
using System.Collections.Generic;
using System.Linq;

using IxbeLor.Core.Common;
using IxbeLor.RemoteSettings.Base;

using Newtonsoft.Json;

using UnityEngine;

namespace IxbeLor.RemoteSettings.PopupOrdering
{
    [System.Serializable]
    public class PopupOrderConfig<TPopup>
    {
        [SerializeField] protected TPopup popUpType;
        [SerializeField] protected bool isEnable;
        [SerializeField] protected int orderIndex;

        public TPopup PopUpType => popUpType;
        public bool IsEnable => isEnable;
        public int OrderIndex => orderIndex;
    }

    [System.Serializable]
    public class PopupOrderConfiguration<TPopup, TConfig, TNode>
        where TConfig : PopupOrderConfig<TPopup>
        where TNode : SequenceNode<TPopup, SequenceNodeFilter<TPopup>, SequenceNodeResult<TPopup, SequenceNodeFilter<TPopup>>>
    {
        [SerializeField]
        private List<TConfig> defaultOrder;
        [SerializeField]
        private List<TNode> appLaunchNodes;

        private IReadOnlyList<TConfig> _defaultOrder;
        private IReadOnlyDictionary<TPopup, TNode> _appLaunchNodes;

        /// <summary>
        /// OrderBy is a stable sort, so entries with equal OrderIndex keep their serialized order.
        /// </summary>
        public IReadOnlyList<TConfig> DefaultOrder =>
            _defaultOrder ?? (_defaultOrder = defaultOrder.OrderBy(v => v.OrderIndex).ToList());

        /// <summary>
        /// ToDictionary throws if two nodes share a popup type, so each type may appear only once.
        /// </summary>
        public IReadOnlyDictionary<TPopup, TNode> AppLaunchNodes =>
            _appLaunchNodes ?? (_appLaunchNodes = appLaunchNodes.ToDictionary(v => v.PopupType, v => v));
    }
}
