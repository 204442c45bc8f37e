function Page_Load() { document.getElementById('fileuploadcontrol').focus(); }
function height() { if (window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px'; }
function success(msg) { document.getElementById('message').textContent = msg.split('|')[1]; }
