/*
 * Holds at most one active drive project, creating it through the factory and closing it only when
 * the project's own CloseAsync agrees. Create and open throw while a project is active, so a
 * caller has to close before opening another. Each change to ActiveProject raises PropertyChanging
 * and PropertyChanged around the assignment, and then ProjectOpened or ProjectClosed. Culture
 * changes pass the new language to the active project. Project files are XML holding only
 * metadata.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BelsaBex.Ots.Devices;
using BelsaBex.UserFiles.OTP;
using IxviVelStudio2.Resources.Branding;
using BelsaBex.Ots.Services;
using IxviVelStudio2.Resources;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxviVelStudio2.Project
{
    public class ProjectManager : ObservableObject, IProjectManager
    {
        
        private readonly IDriveProjectFactory _driveProjectFactory;
        private readonly IMessageService _messageService;

        public ProjectManager(IMessageService messageService, IDriveProjectFactory projectFactory)
        {
            _driveProjectFactory = projectFactory;
            _messageService = messageService;
            TranslationSource.Instance.CultureChanged += Instance_CultureChanged;
        }

        private void Instance_CultureChanged(object? sender, EventArgs e)
        {
            UpdateActiveProjectLanguage();
        }

        private void UpdateActiveProjectLanguage()
        {
            if(ActiveProject != null && TranslationSource.Instance.CurrentCulture != null)
            {
                // Passes the two-letter ISO code of the current culture, for example "de" for a
                // German culture.
                ActiveProject.UpdateLanguage(TranslationSource.Instance.CurrentCulture.TwoLetterISOLanguageName);
            }
        }

        public event EventHandler? ProjectClosed;
        public event EventHandler? ProjectOpened;
        
        public IDriveProject? ActiveProject { get; private set; }

        /// <summary>
        /// The language is applied before PropertyChanged, so listeners first see the project
        /// already in the current language.
        /// </summary>
        public void CreateEmptyProject()
        {
            if (ActiveProject != null)
            {
                throw new InvalidOperationException("Close Other Project");
            }
            OnPropertyChanging(nameof(ActiveProject));
            ActiveProject = _driveProjectFactory.Create();
            UpdateActiveProjectLanguage();
            OnPropertyChanged(nameof(ActiveProject));
            ProjectOpened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true when no project is open. When the project refuses to close, nothing changes
        /// and no event fires.
        /// </summary>
        public async Task<bool> CloseAsync()
        {
            if (ActiveProject == null)
            {
                return true;
            }


            // ConfigureAwait(false) means PropertyChanged and ProjectClosed below may be raised
            // off the UI thread.
            bool closed = await ActiveProject.CloseAsync().ConfigureAwait(false);
            if (closed)
            {
                OnPropertyChanging(nameof(ActiveProject));
                ActiveProject = null;
                OnPropertyChanged(nameof(ActiveProject));
                ProjectClosed?.Invoke(this, EventArgs.Empty);
            }
            return closed;
        }

        public void OpenProject(IEnumerable<IDrive> drives)
        {
            if (ActiveProject != null)
            {
                throw new InvalidOperationException("Close Other Project");
            }
            OnPropertyChanging(nameof(ActiveProject));
            ActiveProject = _driveProjectFactory.Create(drives);
            UpdateActiveProjectLanguage();
            OnPropertyChanged(nameof(ActiveProject));
            ProjectOpened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens an empty project that takes its name and creation date from the project file.
        /// </summary>
        public void OpenProject(string filename)
        {
            // The file is read before CreateEmptyProject, so an unreadable file throws before any
            // project exists; an already active project throws only after the read.
            ProjectFile file;
            using (var stream = File.OpenRead(filename))
            {
                file = (ProjectFile)new XmlSerializer(typeof(ProjectFile)).Deserialize(stream)!;
            }
            CreateEmptyProject();
            // Path and FileName are set after ProjectOpened has fired, so handlers of that event
            // see the project without them. Only CreationDateTime is taken from the file.
            ActiveProject!.Path = filename;
            ActiveProject.FileName = Path.GetFileName(filename);
            ActiveProject.CreationDateTime = file.CreationDateTime;
        }

        /// <summary>
        /// Returns false when there is no project or the write fails with an IO or access error;
        /// other exceptions propagate.
        /// </summary>
        public bool Save(string filePath)
        {
            if (ActiveProject == null)
            {
                return false;
            }
            var file = new ProjectFile
            {
                CreationDateTime = ActiveProject.CreationDateTime,
                LastSavedDateTime = DateTime.Now,
                Brand = BrandStrings.CompanyNameShort,
                ProjectName = Path.GetFileNameWithoutExtension(filePath)
            };
            try
            {
                // File.Create replaces any existing file at this path.
                using var stream = File.Create(filePath);
                new XmlSerializer(typeof(ProjectFile)).Serialize(stream, file);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return false;
            }
            // The project's Path and FileName change only after a successful write.
            ActiveProject.Path = filePath;
            ActiveProject.FileName = Path.GetFileName(filePath);
            return true;
        }
    }
}
