namespace CD2WebAudio3.info.fenterio.www {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void UploadAudioCompletedEventHandler(object sender, UploadAudioCompletedEventArgs e);
}
