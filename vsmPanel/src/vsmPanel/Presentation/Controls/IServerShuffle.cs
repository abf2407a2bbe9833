/*
 * Takes a batch of source and target pairs as a tuple array.
 */
using System;

namespace vsmPanel.Presentation.Controls
{
    public interface IServerShuffle<TSource, TTarget>
    {
        void Take(Tuple<TSource, TTarget>[] takeArray);
    }
}
