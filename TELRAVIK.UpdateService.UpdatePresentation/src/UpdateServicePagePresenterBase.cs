/*
 * Base class for page presenters. It stores the parent presenter, makes Display abstract, routes
 * Cancel to ParentPresenter.Close, leaves Back empty and returns a null HelpPage. The other
 * actions throw NotSupportedException unless a page overrides them.
 */
using System;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public abstract class UpdateServicePagePresenterBase
    {
        public abstract void Display();

        protected UpdateServicePagePresenterBase(IUpdateServicePresenter parentPresenter)
        {
            ParentPresenter = parentPresenter;
        }

        public IUpdateServicePresenter ParentPresenter { get; set; }

        /// <summary>
        /// Gets the help page.
        /// </summary>
        public virtual string HelpPage
        {
            get
            {
                return null;
            }
        }

        public virtual void Cancel()
        {
            ParentPresenter.Close();
        }

        public virtual void Back()
        {
        }

        public virtual void AdvancedInstall()
        {
            // Callers may invoke only the actions a page overrides. For example, the
            // list-of-updates page overrides Install, SaveUpdatesList, SelectAllCritical and
            // SelectNone, but not AdvancedInstall, RemoveCache or CheckForUpdates, so those still
            // throw there.
            throw new System.NotSupportedException();
        }

        public virtual bool Install(bool resuming)
        {
            throw new System.NotSupportedException();
        }

        public virtual void RemoveCache()
        {
            throw new System.NotSupportedException();
        }

        public virtual void SaveUpdatesList()
        {
            throw new System.NotSupportedException();
        }

        public virtual void SelectAllCritical()
        {
            throw new System.NotSupportedException();
        }

        public virtual void SelectNone()
        {
            throw new System.NotSupportedException();
        }

        public virtual void CheckForUpdates()
        {
            throw new System.NotSupportedException();
        }
    }
}
