using System;


namespace vsmPanel.Lib;

/// <summary>
/// A WeakReference variant of System.ref
/// </summary>
public struct Ref<T> where T : class
{
    /// <summary>
    /// Maintain a weak reference
    /// </summary>
    private WeakReference m_oWeakReference;


    /// <summary>
    /// Constructor given a valid reference
    /// </summary>
    public Ref(T obj) => this.m_oWeakReference = new WeakReference(obj);
        

    /// <summary>
    /// Target is the reference
    /// </summary>
    public T Target
    {
        // A default-constructed Ref has no WeakReference and reads as null.
        get
        {
            if (m_oWeakReference == null)
            {
                return null;
            }
            else
            {
                if (!m_oWeakReference.IsAlive)
                {
                    return null;
                }
                else
                {
                    // The target may be collected between the IsAlive check and this read; the
                    // cast still yields null in that case.
                    return m_oWeakReference.Target as T;
                }
            }
        }
        set
        {
            if (m_oWeakReference == null)
            {
                // Setting the target on a default Ref creates the weak reference lazily; since Ref
                // is a struct, this only affects the copy being modified.
                m_oWeakReference = new WeakReference(value);
            }
            else
            {
                m_oWeakReference.Target = value;
            }
        }
    }


    /// <summary>
    /// Determines if Ref has reference
    /// </summary>
    public bool IsAlive
    {
        get
        {
            if (m_oWeakReference == null)
            {
                return false;
            }
            else
            {
                // A true result may already be outdated; read Target and check for null instead.
                return m_oWeakReference.IsAlive;
            }
        }
    }

    /// <summary>
    /// Overlaod base objectimplementation
    /// </summary>
    public override bool Equals(object obj)
    {
        if( obj == null ||
            this.GetType() != obj.GetType())
        {
            return false;   
        }

        // Equality follows the current targets, so two Refs can become equal once both targets are
        // collected.
        Ref<T> oCompare = (Ref<T>) obj;
        T a = this.Target;
        if ( a!= null)
        {
            return a.Equals(oCompare.Target);
        }
        else
        {
            return oCompare.Target == a;
        }
    }

    /// <summary>
    /// Overlaod base objectimplementation
    /// </summary>
    public override int GetHashCode()
    {
        // The hash changes to 0 once the target is collected, so a Ref used as a dictionary key
        // can no longer be found after that.
        T targ = this.Target;
        if (targ != null)
        {
            return targ.GetHashCode();
        }
        else
        {
            return 0;
        }
    }
}
