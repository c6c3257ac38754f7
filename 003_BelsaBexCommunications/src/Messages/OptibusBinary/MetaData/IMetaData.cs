/*
 * Each metadata entry exposes an id, which may be null.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusBinary.MetaData;

internal interface IMetaData
{
    public Nullable<MetaDataId> Id { get; }
}
