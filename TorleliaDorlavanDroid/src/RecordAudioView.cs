/*
 * Records from the microphone into a new cache file. The record button builds and starts a
 * MediaRecorder. The stop button stops and releases it, and only then gives the view model a
 * MediaItemStorage for that path. Whether _recorder is null is the only recording state, so
 * repeated taps on either button are ignored, and OnDestroy releases a recorder that is still
 * running.
 */
using System;
using Torlelia.Dorlavan.Core;

using Android.App;
using Android.Media;
using Android.OS;
using Android.Widget;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Records audio with the microphone into a cache file and hands that file to the view model.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.View")]
    public class RecordAudioView : BaseActivity<RecordAudioViewModel>
    {
        private MediaRecorder _recorder;
        private string _path;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.RecordAudioView);

            InitToolbar();
            FindViewById<Button>(Resource.Id.btnRecord).Click += (s, e) => StartRecording();
            FindViewById<Button>(Resource.Id.btnStop).Click += (s, e) => StopRecording();
        }

        private void StartRecording()
        {
            // A second tap on record while recording does nothing, so the running recorder and its
            // file are kept.
            if (_recorder != null)
            {
                return;
            }
            // The name carries the local time to the second and is turned into a path by
            // GetTempFilePath.
            _path = ("Audio" + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".m4a").GetTempFilePath();
            _recorder = new MediaRecorder();
            // These calls follow the order MediaRecorder requires: source, format, encoder and
            // file before Prepare, and Prepare before Start.
            _recorder.SetAudioSource(AudioSource.Mic);
            _recorder.SetOutputFormat(OutputFormat.Mpeg4);
            _recorder.SetAudioEncoder(AudioEncoder.Aac);
            _recorder.SetOutputFile(_path);
            _recorder.Prepare();
            _recorder.Start();
            FindViewById<TextView>(Resource.Id.txtState).Text = "Opnemen...";
        }

        private void StopRecording()
        {
            if (_recorder == null)
            {
                return;
            }
            _recorder.Stop();
            _recorder.Release();
            // Clearing the recorder lets record start a new file; _path stays for the view model
            // line below.
            _recorder = null;
            ViewModel.MediaFile = new MediaItemStorage { Path = _path };
            FindViewById<TextView>(Resource.Id.txtState).Text = "Opgenomen";
        }

        protected override void OnDestroy()
        {
            // Closing the screen mid-recording releases the recorder without Stop, and the view
            // model never gets the file.
            _recorder?.Release();
            _recorder = null;
            base.OnDestroy();
        }
    }
}
