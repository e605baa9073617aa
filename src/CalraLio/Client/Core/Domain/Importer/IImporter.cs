/*
 * Declares a single import operation that takes a list of SqlExperimentDetails records and returns
 * a bool.
 */
using CalraLio.Client.Core.Domain.Importer.Model;
using System.Collections.Generic;

namespace CalraLio.Client.Core.Domain.Importer
{
    public interface IImporter
    {
        bool Import(List<SqlExperimentDetails> sqlExperimentDetailList);
    }
}
