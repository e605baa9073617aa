using System;
using CommonServiceLocator;
using Pegasus.Client.Core.Domain.Exporter;
using Prism.Events;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class ExporterTests
    {
        private class Locator : ServiceLocatorImplBase
        {
            private readonly IEventAggregator _eventAggregator = new EventAggregator();

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return serviceType == typeof(IEventAggregator) ? _eventAggregator : null;
            }

            protected override System.Collections.Generic.IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                yield break;
            }
        }

        [Fact]
        public void ExportWithoutFilePathOrFilenameThrows()
        {
            ServiceLocator.SetLocatorProvider(() => new Locator());

            Assert.Throws<InvalidOperationException>(() => new NedExporter { Filename = "Run 1" }.Export());
            Assert.Throws<InvalidOperationException>(() => new NedExporter { FilePath = "out" }.Export());
        }
    }
}
