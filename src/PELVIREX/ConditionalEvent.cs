using System.Collections.Generic;

namespace PELVIREX
{
    /// <summary>
    /// Decides whether a settings change may happen. Every plain condition must allow the new
    /// value; then the async condition, if any, gets the value and the change and calls the
    /// change itself once it allows it (for example after a confirmation dialog).
    /// </summary>
    public class ConditionalEvent
    {
        public delegate bool ConditionDelegate(object value);
        public delegate void ConditionAsyncDelegate(object value, VoidMethod apply);

        List<ConditionDelegate> conditions = new List<ConditionDelegate>();
        ConditionAsyncDelegate asyncCondition;

        public void AddCondition(ConditionDelegate condition)
        {
            conditions.Add(condition);
        }

        public void SetAsyncCondition(ConditionAsyncDelegate condition)
        {
            asyncCondition = condition;
        }

        /// <summary>
        /// Calls changes when allowed. With useAsync false the async condition is skipped.
        /// </summary>
        public void CheckConditions(VoidMethod changes, object value, bool useAsync)
        {
            foreach (ConditionDelegate c in conditions)
                if (!c(value))
                    return;

            if (useAsync && asyncCondition != null)
                asyncCondition(value, changes);
            else
                changes();
        }
    }
}
