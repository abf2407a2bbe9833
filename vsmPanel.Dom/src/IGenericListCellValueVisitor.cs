/*
 * Visitor over the two cell value kinds, passing caller state in and returning a result.
 */
using System;

namespace vsmPanel.Dom
{
  public interface IGenericListCellValueVisitor<TState, TResult>
  {
    TResult Visit(GenericListCellValue.ImageId value, TState state);
    TResult Visit(GenericListCellValue.String value, TState state);
  }

}
