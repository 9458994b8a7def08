using UnityEngine;
using System;
using System.IO;
using System.Runtime.CompilerServices;
#if UNITY_WP8 && !UNITY_EDITOR
using Microsoft.Phone.Tasks;
#elif UNITY_WIN && !UNITY_EDITOR
using Windows.Foundation;
using Windows.Phone.System.Inventory;
using Windows.Services.Store;
using Windows.UI.ViewManagement;
using Windows.Storage;
using Windows.Networking.Connectivity;
using Windows.System;
#endif

using ICSharpCode.SharpZipLib.Zip;

using BellaRo;

public class WP8StaticInterop
{
    public static event Action<float> PhoneVibrateHandler;
    public static event Action PhoneStopVibrateHandler;
    
    public static void PhoneVibrate(float seconds)
    {
        Handheld.Vibrate();
    }

    public static void PhoneStopVibrate()
    {
        if ( PhoneStopVibrateHandler != null)
        {
            PhoneStopVibrateHandler();
        }
    }

    public static Action<string, Action<bool, IAPTransaction>> ExternBuyInAppPurchase = null;
    public static void BuyInAppPurchase(string productId, Action<byte, IAPTransaction> BuyInAppPurchaseCallback)
    {
        if (ExternBuyInAppPurchase != null)
        {
            ExternBuyInAppPurchase(productId, (bool result, IAPTransaction transaction) =>
            {
                if (result)
                {
                    BuyInAppPurchaseCallback(1, transaction);
                }
                else 
                {
                    BuyInAppPurchaseCallback(2, transaction);
                }
            });
        }
    }

    public static Action<IAPTransaction, Action<IAPTransaction, bool>> ExternReportProductFulfilment = null;
    public static void ReportProductFulfilment(IAPTransaction transaction, Action<IAPTransaction, bool> callback)
    {
        if (ExternReportProductFulfilment != null)
        {
            ExternReportProductFulfilment(transaction, callback);
        }
        else
        {
            Debug.LogError("ExternReportProductFulfilment is not set!!");
            if (callback != null)
                callback(transaction, false);
        }
    }

    public static Action<string, Action<string, bool>> ExternCheckIAPProductIsActive = null;
    public static void CheckIAPProductIsActive(string productId, Action<string, bool> callback)
    {
        if (ExternCheckIAPProductIsActive != null)
        {
            ExternCheckIAPProductIsActive(productId, callback);
        }
    }

    public static Action<string[], Action<string[], bool[]>> ExternCheckIAPProductsAreActive = null;
    public static void CheckIAPProductsAreActive(string[] productIds, Action<string[], bool[]> callback)
    {
        if (ExternCheckIAPProductsAreActive != null)
        {
            ExternCheckIAPProductsAreActive(productIds, callback);
        }
    }

    public static Action<Stream, string> ExternExtractZipFile = null;
    public static void ExtractZipFile(Stream zipStream, string extractDirectory)
    {
        if(ExternExtractZipFile != null)
        {
            ExternExtractZipFile(zipStream, extractDirectory);
        }
    }

    public static Action<string, string> ExternSharePhotoAndMessageToFacebook = null;
    public static void SharePhotoAndMessageToFacebook(string imageFilePath, string message)
    {
        if( ExternSharePhotoAndMessageToFacebook != null)
        {
            ExternSharePhotoAndMessageToFacebook(imageFilePath, message);
        }
    }
    
    public static Func<bool> ExternIsNetworkAvailable = null;
    public static bool CheckIsNetworkAvailable()
    {
        if(ExternIsNetworkAvailable != null)
        {
            return ExternIsNetworkAvailable();
        }

        return false;
    }

    public static Action<string,string,string> ExternSendEmail = null;
    public static void SendEmail(string subject, string body, string recipient)
    {
        if(ExternSendEmail != null)
        {
            ExternSendEmail(subject, body, recipient);
        }
    }

    public static Action<string> ExternOpenWebBrowser = null;
    public static void OpenWebBrowser(string absoluteUrl)
    {
        if (ExternOpenWebBrowser != null)
        {
            ExternOpenWebBrowser(absoluteUrl);
        }
    }

    public static Action<string> ExternGoogleAnalyticsSendView = null;

    public struct GoogleAnalyticsTransactionItemInfo
    {
        public string SKU;
        public string Name;
        public Int64 PriceInMicros;
        public Int64 Quantity;
    }
    
    public struct GoogleAnalyticsTransactionInfo
    {
        public string ID;
        public Int64 Cost;
        
        public GoogleAnalyticsTransactionItemInfo[] Items;
    }


    public static Action<string, string, string, int> ExternGoogleAnalyticsSendEvent = null;
    
    public static void GoogleAnalyticSendEvent(string eventCategory, string eventName, string label, int value)
    {
        if (ExternGoogleAnalyticsSendEvent != null)
        {
            ExternGoogleAnalyticsSendEvent(eventCategory, eventName, label, value);
        }
    }

    public static Action<string, string, string> ExternGoogleAnalyticsSendSocial = null;

    
    public static Action<GoogleAnalyticsTransactionInfo> ExternGoogleAnalyticsSendTransaction = null;
    public static void GoogleAnalyticsSendTransaction(GoogleAnalyticsTransactionInfo transaction)
    {
        if(ExternGoogleAnalyticsSendTransaction != null)
        {
            ExternGoogleAnalyticsSendTransaction(transaction);
        }
    }

    public static void GoogleAnalyticsSendView(string viewName)
    {
        if (ExternGoogleAnalyticsSendView != null)
        {
            ExternGoogleAnalyticsSendView(viewName);
        }
    }

    public static void GoogleAnalyticsSendSocial(string network, string action, string target)
    {
        if(ExternGoogleAnalyticsSendSocial != null)
        {
            ExternGoogleAnalyticsSendSocial(network, action, target);
        }
    }

    public static Action<string, Action<bool, RedeemCodeModel>> ExternGetRedeemCodeContent = null;
    public static void GetRedeemCodeContent(string redeemCodeKey, Action<bool, RedeemCodeModel> callback)
    {
        if(ExternGetRedeemCodeContent != null)
        {
            ExternGetRedeemCodeContent(redeemCodeKey, callback);
        }
    }

    public static Action<string ,Action<bool>> ExternMarkRedeemCodeAsRedeemed = null;
    public static void MarkRedeemCodeAsRedeemed(string redeemCodeKey, Action<bool> callback)
    {
        if (ExternMarkRedeemCodeAsRedeemed != null)
        {
            ExternMarkRedeemCodeAsRedeemed(redeemCodeKey, callback);
        }
    }
} 
