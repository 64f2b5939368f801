/*
 * Keeps the session's service list. AddService and RemoveService change it only when the name is
 * actually added or removed. Each change sets session.IsDirty and sends a ServiceAddedMessage or
 * ServiceRemovedMessage through WeakReferenceMessenger.Default.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Util;

namespace Datadog.VisualStudio.Core.Managers.Impl
{
    public class ServiceManager : ISolutionManager
    {
        private readonly ISessionContext session;

        public ServiceManager(ISessionContext session)
        {
            this.session = session;
        }

        public bool CanAddService(string service)
        {
            // A null Services list counts as not containing the name, so any non-empty name is
            // then addable.
            return !string.IsNullOrEmpty(service) && session.Services?.Contains(service) != true;
        }

        public void AddService(string service)
        {
            Ensure.NotEmpty(service, nameof(AddService));
            
            // The list is created on first add.
            session.Services ??= new List<string>();
            
            // A duplicate is ignored: the dirty flag stays as it was and no message is sent.
            if (session.Services.Contains(service))
            {
                return;
            }

            session.Services.Add(service);
            session.IsDirty = true;

            WeakReferenceMessenger.Default.Send(new ServiceAddedMessage(service));
        }

        public void RemoveService(string service)
        {
            Ensure.NotEmpty(service, nameof(RemoveService));
            
            // A name not in the list is ignored with no dirty flag and no message.
            if (session.Services.Contains(service))
            {
                session.Services.Remove(service);
                session.IsDirty = true;

                WeakReferenceMessenger.Default.Send(new ServiceRemovedMessage(service));
            }
        }
    }
}
