/*
 * Lets a view model collect photos by key, from the camera or the gallery, and show them in up to
 * six image slots. GetImg asks the user for a source and runs the take or pick command. Both load
 * the media file through GetImgFromFile, which resizes the bytes when an IImgResize service is
 * registered, stores them in Imgs under the command parameter's text, and refreshes the matching
 * slot. InitImgCmd must run before any command is executed, because the command properties stay
 * null until then. The two handlers set IsBusy while they work and clear it when they return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Caliburn.Micro.Xamarin.Forms;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Toasts;

namespace System
{
    public class BaseVM_ImgPick<T> : BaseVM<T> where T : new()
    {
        /// <summary>
        /// Image bytes keyed by the command parameter's text; a repeated key replaces the earlier
        /// photo instead of adding a second entry.
        /// </summary>
        public virtual IDictionary<string, byte[]> Imgs { get; set; } = new Dictionary<string, byte[]>();

        //照片
        public virtual string NullImg { get; set; }
        public virtual ICommand GetImgCmd { get; protected set; }
        public virtual ICommand TakePhotoCmd { get; protected set; }
        public virtual ICommand PickPhotoCmd { get; protected set; }

        /// <summary>
        /// UpdateImgSrc fills these slots by finding a side word (front, back, left, right, top,
        /// bottom) in the key.
        /// </summary>
        public virtual ImageSource ImgSourceF { get; set; }
        public virtual ImageSource ImgSourceB { get; set; }
        public virtual ImageSource ImgSourceL { get; set; }
        public virtual ImageSource ImgSourceR { get; set; }
        public virtual ImageSource ImgSourceU { get; set; }
        public virtual ImageSource ImgSourceD { get; set; }


        /// <summary>
        /// When NullImg is set, every slot is reset to that placeholder and notifications are
        /// raised so bound images refresh; an empty or null NullImg leaves the slots as they are.
        /// Calling this again replaces the three commands.
        /// </summary>
        public virtual void InitImgCmd()
        {

            if (!string.IsNullOrEmpty(this.NullImg))
            {

                ImgSourceF = this.NullImg;
                ImgSourceB = this.NullImg;
                ImgSourceL = this.NullImg;
                ImgSourceR = this.NullImg;
                ImgSourceU = this.NullImg;
                ImgSourceD = this.NullImg;
                NotifyOfPropertyChange(() => ImgSourceF);
                NotifyOfPropertyChange(() => ImgSourceB);
                NotifyOfPropertyChange(() => ImgSourceL);
                NotifyOfPropertyChange(() => ImgSourceR);
                NotifyOfPropertyChange(() => ImgSourceU);
                NotifyOfPropertyChange(() => ImgSourceD);
            }
            GetImgCmd = new Command(GetImg);
            TakePhotoCmd = new Command(TakePhotoCmdFun);
            PickPhotoCmd = new Command(PickPhotoCmdFun);
        }
        private async void GetImg(object d)
        {
            // The view is located from this view model; if it is not a Page, no sheet is shown and
            // nothing happens.
            var v = ViewLocator.LocateForModel(this,
                  null, null) as Page;
            if (v != null)
            {

                // Cancel or dismissing the sheet matches neither option and falls to default. The
                // parameter d is passed through unchanged, so it becomes the storage key.
                var v2 = await v.DisplayActionSheet("上传照片", "取消", null, "从相册中选取", "现场拍照");
                switch (v2)
                {
                    case "从相册中选取":
                        PickPhotoCmd.Execute(d);
                        break;
                    case "现场拍照":
                        TakePhotoCmd.Execute(d);
                        break;
                    default:
                        break;
                }
            }
        }
        private async void TakePhotoCmdFun(object d)
        {
            this.IsBusy = true;
            // The parameter's text is both the file name and the Imgs key, e.g. a parameter "正面照"
            // gives "正面照.jpg", and because it contains 正面 it fills ImgSourceF.
            string nameStr = d.ToString();
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    UIHelper.ShowToast("摄像头没有准备好或不支持", "获取照片失败", ToastNotificationType.Error);
                    IsBusy = false;
                    return;
                }

                // A custom photo size of 30 asks Plugin.Media to scale the captured photo to 30
                // percent of full size, saved as JPEG at quality 92.
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "800li",
                    Name = string.Format("{0}.jpg", nameStr),
                    CompressionQuality = 92,
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 30
                });

                // A null file means the user backed out of the camera; busy is cleared and nothing
                // is stored.
                if (file == null)
                {
                    IsBusy = false;
                    return;
                }

                // The file is disposed only after its bytes have been copied into Imgs.
                await GetImgFromFile(nameStr, file);
                file.Dispose();
            }
            catch (Exception ex)
            {
                // Failures, including initialization, become a toast instead of propagating, since
                // an async void handler has no caller to catch them.
                string errInfo = ex.GetAllMsg();
                UIHelper.ShowToast(string.Format("{0}", errInfo), "获取照片失败", ToastNotificationType.Error);

            }

            IsBusy = false;
        }
        /// <summary>
        /// Same flow as TakePhotoCmdFun, but the photo comes from the gallery at its stored size
        /// and is only shrunk by GetImgFromFile.
        /// </summary>
        private async void PickPhotoCmdFun(object d)
        {
            this.IsBusy = true;
            string nameStr = d.ToString();
            try
            {
                await CrossMedia.Current.Initialize();

                // The gallery needs no camera, only photo picking support.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    UIHelper.ShowToast("存储卡没有准备好或相册不支持", "获取照片失败", ToastNotificationType.Error);
                    IsBusy = false;
                    return;
                }
                MediaFile file = await CrossMedia.Current.PickPhotoAsync();

                if (file == null)
                {
                    IsBusy = false;
                    return;
                }
                await GetImgFromFile(nameStr, file);
                file.Dispose();
            }
            catch (Exception ex)
            {
                string errInfo = ex.GetAllMsg();
                UIHelper.ShowToast(string.Format("{0}", errInfo), "获取照片失败", ToastNotificationType.Error);

            }

            IsBusy = false;
        }
        /// <summary>
        /// X and Y default to 500 and go straight to the resize service.
        /// </summary>
        protected virtual async Task GetImgFromFile(string nameStr, MediaFile file, int X = 500, int Y = 500)
        {
            using (var stream = file.GetStream())
            {
                var bytes = new byte[stream.Length];
                await stream.ReadAsync(bytes, 0, (int)bytes.Length);


                // Without a registered IImgResize the original bytes are kept unchanged.
                var implement = DependencyService.Get<IImgResize>();
                byte[] img = null;
                if (implement != null)
                {
                    img = implement.ResizeImage(bytes, X, Y);
                }
                else
                {
                    img = bytes;
                }
                if (Imgs.ContainsKey(nameStr))
                    Imgs[nameStr] = img;
                else
                    Imgs.Add(nameStr, img);

                // The key is stored first, so a key with no side word is still kept in Imgs even
                // though no slot changes.
                UpdateImgSrc(nameStr, img);

            }
        }
        protected virtual void UpdateImgSrc(string nameStr, byte[] tempImg2)
        {
            // The tests run in order and the first match wins: a key containing both 正面 and 背面
            // fills only the front slot.
            if (nameStr.IndexOf("正面") >= 0)
            {
                // The factory opens a new MemoryStream over the same bytes each time the image is
                // loaded, so the source can be read more than once.
                ImgSourceF = ImageSource.FromStream(() => new MemoryStream(tempImg2));
                NotifyOfPropertyChange(() => ImgSourceF);

            }
            else if (nameStr.IndexOf("背面") >= 0)
            {
                ImgSourceB = ImageSource.FromStream(() => new MemoryStream(tempImg2));
                NotifyOfPropertyChange(() => ImgSourceB);

            }
            else if (nameStr.IndexOf("左侧") >= 0)
            {
                ImgSourceL = ImageSource.FromStream(() => new MemoryStream(tempImg2));
                NotifyOfPropertyChange(() => ImgSourceL);

            }
            else if (nameStr.IndexOf("右侧") >= 0)
            {
                ImgSourceR = ImageSource.FromStream(() => new MemoryStream(tempImg2));
                NotifyOfPropertyChange(() => ImgSourceR);

            }
            else if (nameStr.IndexOf("上面") >= 0)
            {
                ImgSourceU = ImageSource.FromStream(() => new MemoryStream(tempImg2));
                NotifyOfPropertyChange(() => ImgSourceU);

            }
            else if (nameStr.IndexOf("下面") >= 0)
            {
                ImgSourceD = ImageSource.FromStream(() => new MemoryStream(tempImg2));
                NotifyOfPropertyChange(() => ImgSourceD);

            }

        }
    }
}
