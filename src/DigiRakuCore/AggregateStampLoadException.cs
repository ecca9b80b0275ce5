/*
 * Bundles several StampLoadException failures into one AggregateException and also keeps them as a
 * typed list in ErrorStampDataList.
 */
using System;
using System.Collections.Generic;

namespace DigiRakuCore
{
    public class AggregateStampLoadException : AggregateException
    {
        public IList<StampLoadException> ErrorStampDataList { get; private set; }
        public AggregateStampLoadException(IList<StampLoadException> errorStampExceptions) : base(errorStampExceptions)
        {
            this.ErrorStampDataList = errorStampExceptions;
        }
    }
}
