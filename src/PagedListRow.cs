/*
 * Base for list-row components; each subclass fills itself from one TModel value in Initialize.
 */
using UnityEngine;

public abstract class PagedListRow<TModel> : MonoBehaviour {
    public abstract void Initialize(TModel model);
}
