/*
 * Sends an AtEnterRequest to the session controller each time the serialized ObjectActivator
 * raises OnActivate.
 */
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Map.Object.Decoration
{
    public class AcademyObject : MapObjectBase
    {
        [SerializeField] private ObjectActivator _activator;

        private SessionController _sessionController;

        [Inject]
        public void Construct(SessionController sessionController)
        {
            _sessionController = sessionController;
            // The subscription is made only when Zenject injects dependencies, so activations
            // raised before Construct runs send nothing.
            _activator.OnActivate += Activate;
        }

        private void Activate()
        {
            _sessionController.SendMsg(new AtEnterRequest());
        }
    }
}
