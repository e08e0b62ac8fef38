/*
 * Wraps an access-table row for binding: Name reads and writes the row's name directly, and Rights
 * lazily creates one RightVM each for Connect, Control and Admin over the same row. The list is
 * reused on later reads, so every caller sees the same RightVM instances.
 */
using NetLimiter.Service;
using NetLimiter.Service.Api;
using NetLimiter.Service.Security;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;

namespace NLClientApp.Users
{
    public class AccessTableRowVM
    {
        AccessTableRow _model;
        List<RightVM> _rights;

        public AccessTableRow Model => _model;

        public string Name
        {
            get => _model.Name;
            set => _model.Name = value;
        }

        public IEnumerable<RightVM> Rights
        {
            get
            {
                if (_rights == null)
                {
                    _rights = new List<RightVM>()
                    {
                        new RightVM(_model, NetLimiter.Service.Security.Rights.Connect),
                        new RightVM(_model, NetLimiter.Service.Security.Rights.Control),
                        new RightVM(_model, NetLimiter.Service.Security.Rights.Admin)
                    };
                }

                return _rights;
            }
        }

        /// <summary>
        /// A null row is rejected here, so the getters can use _model without checking it.
        /// </summary>
        public AccessTableRowVM(AccessTableRow model)
        {
            if (model == null)
            {
                throw new ArgumentNullException();
            }

            _model = model;
        }
    }
}
