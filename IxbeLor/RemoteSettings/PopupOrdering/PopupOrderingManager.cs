/*
 * Keeps a popup display order per category by merging a remote list from Firebase Remote Config
 * with a locally configured default, then walks that order running sequence nodes. The preload
 * handler stores the parsed remote list. CreatePopupOrder must run after it, because it reads that
 * list and builds PopupOrder, which StartPopupSequence and CanExecuteSequence both read. It also
 * persists, through Preferences, the date each floating icon id was last marked.
 */
namespace IxbeLor.RemoteSettings.PopupOrdering
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Core.Analytics;
    using Core.Common;
    using Core.Data;
    using Core.Extensions;
    using Core.Interfaces;
    using Base;
    using Firebase.RemoteConfig;
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using UnityEngine;

    public class PopupOrderingManager<TSelf, TPopup, TData> : PreloadableSingleton<TSelf>, IDataPreloadHandler<List<TData>>
           where TData : PopupOrderData<TPopup>
           where TSelf : class, IPreloadable, new()
    {
        /// <summary>
        /// Remote key format: category OutOfCash with the name OutOfCashPopUps yields
        /// "OutOfCash_OutOfCashPopUps".
        /// </summary>
        protected const string RemoteCategoryNameFormat = "{0}_{1}";
        protected virtual RemoteSettingsCategory Category => RemoteSettingsCategory.Common;

        protected virtual string CategoryName => string.Empty;
        
        /// <summary>
        /// Maps each popup type to its enabled flag and order index, filled in the order
        /// CreatePopupOrder decides. It stays null until CreatePopupOrder runs.
        /// </summary>
        public Dictionary<TPopup, (bool isEnabled, int orderIndex)> PopupOrder { get; private set; }
        
        public event Action<TPopup, string, bool> FloatingIconNotificationStatusUpdated = (value, id, visited) => { }; 

        List<TData> IDataPreloadHandler<List<TData>>.PreloadedDataObject { get; set; }

        protected Dictionary<TPopup, Dictionary<string, DateTime>> _floatingIconNotificationState;

        protected IDataPreloadHandler<List<TData>> OrderDataPreloader => this;

        Task IDataPreloadHandler<List<TData>>.PreloadDataObject()
        {
            OrderDataPreloader.PreloadedDataObject = GetPopupOrder();
            return Task.CompletedTask;
        }

        protected override async Task PreloadData()
        {
        }
        
        public virtual KeyValuePair<string, string> GetDefaultKeyValuePair()
        {
            return new KeyValuePair<string, string>(string.Format(RemoteCategoryNameFormat, Category, CategoryName), "");
        }

        public void CreatePopupOrder(TPopup[] excludeTypes, IReadOnlyList<PopupOrderConfig<TPopup>> defaultOrder)
        {
            _floatingIconNotificationState = LazySingleton<Preferences>.Instance.GetFloatingIconsNotificationState<TPopup>() ?? new Dictionary<TPopup, Dictionary<string, DateTime>>();

            var tempDefaultOrder = defaultOrder
                .Where(item => excludeTypes == null || !excludeTypes.Contains(item.PopUpType)).ToList();

            // A null or empty remote list means the filtered default order is used unchanged.
            if (OrderDataPreloader.PreloadedDataObject.IsNullOrEmpty())
            {
                PopupOrder = tempDefaultOrder.ToDictionary(v => v.PopUpType, v => (v.IsEnable, v.OrderIndex));
                return;
            }
            
            // Remote entries keep only types found in the filtered default. They are sorted by
            // remote OrderIndex and renumbered 0..M-1, so only their relative order matters, not
            // the index values.
            var serverData = new List<TData>(OrderDataPreloader.PreloadedDataObject).Where(item => excludeTypes == null || !excludeTypes.Contains(item.PopUpType))
                .Where(item => tempDefaultOrder.Any(e => e.PopUpType.Equals(item.PopUpType)))
                .OrderBy(item => item.OrderIndex)
                .Select((item, index) => (item, index))
                .ToDictionary(v => v.index, v => v.item);
            
            PopupOrder = new Dictionary<TPopup, (bool isEnabled, int orderIndex)>();
            
            var shift = 0; // since Firebase index sometimes may be incorrect,so difference between serverData[i].index and tempDefaultOrder[index].index can be more that 1.
            // Remote entries fill the first M slots and default entries fill the rest. Example:
            // with default A,B,C,D and a remote list of only C, slot 0 takes C (shift 1) and slots
            // 1 and 2 take A and B. Slot 3 tries C again, which TryAdd skips, and the loop below
            // then adds D, giving C,A,B,D.
            for (var index = 0; index < tempDefaultOrder.Count; index++)
            {
                if (serverData.TryGetValue(index, out var tempData))
                {
                    PopupOrder.TryAdd(tempData.PopUpType, (tempData.IsEnable, tempData.OrderIndex));
                    shift++;
                }
                else
                {
                    var tempOrder = tempDefaultOrder[index - shift];
                    PopupOrder.TryAdd(tempOrder.PopUpType, (tempOrder.IsEnable, tempOrder.OrderIndex));
                    if (index == tempDefaultOrder.Count - 1)
                    {
                        // On the last slot, stepping shift back to zero reaches the default
                        // entries that the shifted index never got to. TryAdd skips those already
                        // present.
                        while (shift > 0)
                        {
                            shift--;
                            tempOrder = tempDefaultOrder[index - shift];
                            PopupOrder.TryAdd(tempOrder.PopUpType, (tempOrder.IsEnable, tempOrder.OrderIndex));                            
                        }
                    }
                }
            }

            foreach (var keyValuePair in PopupOrder.Where(keyValuePair => !keyValuePair.Value.isEnabled))
            {
                MonoSingleton<Analytics>.Instance.LogEvent("alerted", "floating_icon", "home", Enum.GetName(typeof(TPopup), keyValuePair.Key));
            }
        }
        
        /// <summary>
        /// Runs nodes in PopupOrder enumeration order, awaiting each before the next. A type with
        /// no node is logged and skipped, and a cancelled token ends the run once the current
        /// Execute completes.
        /// </summary>
        public async Task StartPopupSequence<TNode>(IReadOnlyDictionary<TPopup, TNode> nodes,
                CancellationToken token, int hideScreenTimeOutMils)
            where TNode : SequenceNode<TPopup, SequenceNodeFilter<TPopup>, SequenceNodeResult<TPopup, SequenceNodeFilter<TPopup>>>
        {
            var filters = new Dictionary<TPopup, bool>();
            foreach (var keyValuePair in PopupOrder)
            {
                // A filter can only switch an enabled entry off, never turn a disabled one on.
                // Disabled entries still have Execute called with false.
                var  executeNode = keyValuePair.Value.isEnabled;
                if (filters.TryGetValue(keyValuePair.Key, out var availableByFilter))
                {
                    executeNode &= availableByFilter;
                }
                
                if (nodes.TryGetValue(keyValuePair.Key, out var node))
                {
                    var result = await node.Execute(executeNode, hideScreenTimeOutMils);

                    // If canceled, breaking sequence
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // If all nodes can't be executed, go to next sequence
                    if (!result.ContinueSequence)
                    {
                        break;
                    }

                    if (result.AvailableFilters.IsNullOrEmpty())
                    {
                        continue;
                    }
                    foreach (var filter in result.AvailableFilters)
                    {
                        // TryAdd keeps the first filter seen for a type, so an earlier node's
                        // setting wins.
                        filters.TryAdd(filter.AffectedType, filter.IsEnabled);
                    }
                }
                else
                {
                    Debug.LogError("Trying to execute not existing node logic");
                }
            }
        }
        
        /// <summary>
        /// True when there is no record, or when the record's date is before today's PstNow date. A
        /// record from yesterday gives 1 day, so true; one from today gives 0, so false.
        /// </summary>
        public bool GetFloatingState(TPopup popupType, string id)
        {
            if (_floatingIconNotificationState != null && _floatingIconNotificationState.TryGetValue(popupType, out var notificationValues) &&
                    notificationValues.TryGetValue(id, out var displayDate))
            {
                return (DateTimeExtensions.PstNow.Date - displayDate.Date).TotalDays > 0;
            }

            return true;
        }
        
        public void NotifyFloatingStatusChanged(TPopup popupType, string id)
        {
            try
            {
                // Before CreatePopupOrder runs, the map is null. The resulting exception is caught
                // and only logged as a warning, so nothing is stored and no event is raised.
                if (_floatingIconNotificationState.TryGetValue(popupType, out var notificationValues))
                {
                    if (!notificationValues.TryAdd(id, DateTimeExtensions.PstNow))
                    {
                        notificationValues[id] = DateTimeExtensions.PstNow;
                    }
                }
                else
                {
                    _floatingIconNotificationState.Add(popupType, new Dictionary<string, DateTime> { { id, DateTimeExtensions.PstNow } });
                }
                
                // The whole map is written back on each call, and then the event fires with false
                // as its last argument.
                LazySingleton<Preferences>.Instance.SetFloatingIconsNotificationState(_floatingIconNotificationState);
                FloatingIconNotificationStatusUpdated?.Invoke(popupType, id, false);
            }
            catch (Exception ex)
            {
                Debug.LogWarning(ex);
            }
        }
        
        /// <summary>
        /// True as soon as a node's type is enabled in PopupOrder and that node reports CanExecute.
        /// Types missing from PopupOrder are skipped, and an empty node map gives false.
        /// </summary>
        public bool CanExecuteSequence<TNode>(IReadOnlyDictionary<TPopup, TNode> nodes)
               where TNode : SequenceNode<TPopup, SequenceNodeFilter<TPopup>, SequenceNodeResult<TPopup, SequenceNodeFilter<TPopup>>>
        {
            foreach (var (popUpType, baseNode) in nodes)
            {
                if (!PopupOrder.TryGetValue(popUpType, out var orderData) || !orderData.isEnabled)
                {
                    continue;
                }
                
                if (baseNode.CanExecute)
                {
                    return true;
                }
            }

            return false;
        }

        [CanBeNull]
        private List<TData> GetPopupOrder()
        {
            try
            {
                // Any fetch or parse exception is logged and becomes null, which makes
                // CreatePopupOrder fall back to the default order.
                var keyValue = FirebaseRemoteConfig.DefaultInstance.GetValue(string.Format(RemoteCategoryNameFormat, Category, CategoryName));
                return JsonConvert.DeserializeObject<List<TData>>(keyValue.StringValue);
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
                return null;
            }
        }
    }
}
