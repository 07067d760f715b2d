<!DOCTYPE html>
<!-- Stand-in for WebAccess's node view. -->
<html>
<body>
    <p>Node deployed. <a href="/Express.aspx">Express</a></p>
</body>
</html>
