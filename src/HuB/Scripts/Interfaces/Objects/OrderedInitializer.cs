using System;
using UnityEngine;

namespace HuB.Scripts.Interfaces.Objects
{
    /// <summary>
    /// Runs OrderedAwake of each IOrderedInitializable on its object, each waiting for the previous
    /// callback, then OrderedStart the same way. It begins in Start, after every Awake of the scene.
    /// </summary>
    public class OrderedInitializer : MonoBehaviour
    {
        public delegate void InitializationCallback();

        private IOrderedInitializable[] m_arInitializables;

        private void Start()
        {
            m_arInitializables = gameObject.GetComponents<IOrderedInitializable>();

            RunInOrder(0, (initializable, callback) => initializable.OrderedAwake(callback),
                () => RunInOrder(0, (initializable, callback) => initializable.OrderedStart(callback), null));
        }

        private void RunInOrder(int _iIndex, Action<IOrderedInitializable, InitializationCallback> _step, Action _finishedCallback)
        {
            if (_iIndex >= m_arInitializables.Length)
            {
                _finishedCallback?.Invoke();
                return;
            }

            _step(m_arInitializables[_iIndex], () => RunInOrder(_iIndex + 1, _step, _finishedCallback));
        }
    }
}
