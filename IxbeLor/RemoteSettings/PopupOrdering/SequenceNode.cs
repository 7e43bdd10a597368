/*
 * Defines the parts of a popup sequence: ScriptableObject nodes that each handle one popup type,
 * editor-set filters a node may return to enable or disable later types, and a result telling the
 * manager whether to go on.
 */
namespace IxbeLor.RemoteSettings.PopupOrdering
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using UnityEngine;
    
    public abstract class SequenceNode<TPopup, TFilter, TResult> : ScriptableObject
           where TFilter : SequenceNodeFilter<TPopup>
           where TResult : SequenceNodeResult<TPopup, TFilter>
    {
        public abstract TPopup PopupType { get; }
        [SerializeField] protected List<TFilter> filters;

        public abstract Task<TResult> Execute(bool execute, int hideScreenTimeOutMils);
        /// <summary>
        /// This is a getter-only auto-property, so a node that does not override it reports false
        /// and CanExecuteSequence never counts it.
        /// </summary>
        public virtual bool CanExecute { get; }
    }

    [System.Serializable]
    public class SequenceNodeFilter<TPopup> 
    {
        [SerializeField] protected TPopup affectedType;
        [SerializeField] protected bool   isEnabled;

        public TPopup AffectedType => affectedType;
        public bool IsEnabled => isEnabled;
    }

    public class SequenceNodeResult<TPopup, TFilter> where TFilter : SequenceNodeFilter<TPopup>
    {
        public bool ContinueSequence { get; }
        public List<TFilter> AvailableFilters { get; }

        public SequenceNodeResult(bool continueSequence, List<TFilter> availableFilters = null)
        {
            ContinueSequence = continueSequence;
            AvailableFilters = availableFilters;
        }
    }
}
